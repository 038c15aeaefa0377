using System;
using System.Collections.Generic;
using QuaneRel.Db.Model.AbilitySettings;
using QuaneRel.Db.Model.Entities;
using UniRx;
using UnityClient.Heroes.Models;

namespace UnityClient.Heroes
{
    /// <summary>
    /// Ability use of one hero. The view locks and unlocks CanUseAbilities and UsingAbility around
    /// the ability animation; OnAbilityStopped follows once the ability's casting and active time
    /// are over.
    /// </summary>
    public class AbilityHandler
    {
        private readonly List<UserAbility> _abilities = new List<UserAbility>();
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private Hero _owner;

        public readonly ReactiveProperty<bool> CanUseAbilities = new ReactiveProperty<bool>(true);
        public readonly ReactiveProperty<bool> UsingAbility = new ReactiveProperty<bool>();

        public event Action<BasicAbilitySettings, Hero> OnAbilityUsed;
        public event Action OnAbilityStopped;

        public List<UserAbility> Abilities
        {
            get { return _abilities; }
        }

        public void SetOwner(Hero owner)
        {
            _owner = owner;
        }

        public void LoadAbilities(List<UserAbility> abilities)
        {
            _abilities.Clear();
            _abilities.AddRange(abilities);
        }

        /// <summary>
        /// target is null for an ability without a target. Times in the settings are milliseconds.
        /// </summary>
        public void UseAbility(BasicAbilitySettings settings, Hero target)
        {
            SimpleLogger.Logger.Log<AbilityHandler>("UseAbility -> " + settings.DbEntity.Name + ", owner " + (_owner != null ? _owner.PlayerName : "none"));
            _disposables.Clear();
            if (OnAbilityUsed != null)
            {
                OnAbilityUsed(settings, target);
            }

            var castingTime = settings.CastingTime.Base * 0.001f;
            var activatedTime = settings.ActivatedTime.HasValue ? settings.ActivatedTime.Value.Base * 0.001f : 0f;
            Observable.Timer(TimeSpan.FromSeconds(castingTime + activatedTime)).Subscribe(_ =>
            {
                if (OnAbilityStopped != null)
                {
                    OnAbilityStopped();
                }
            }).AddTo(_disposables);
        }

        public void Destroy()
        {
            _disposables.Clear();
            _abilities.Clear();
        }
    }
}
