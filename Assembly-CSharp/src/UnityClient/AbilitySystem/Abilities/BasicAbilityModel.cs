using System;
using QuaneRel.Db.Model.AbilitySettings;
using UniRx;
using UnityClient.Heroes.Models;

namespace UnityClient.AbilitySystem.Abilities
{
    /// <summary>
    /// State of one use of an ability: activation, the end of its casting time, deactivation after
    /// its active time (or when the owner dies), and the reset on the owner's next respawn.
    /// </summary>
    public class BasicAbilityModel
    {
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public event Action OnActivate;
        public event Action OnActivationFinished;
        public event Action OnDeactivate;
        public event Action OnReset;

        public BasicAbilityModel(BasicAbilitySettings settings, Hero owner)
        {
            SharedSettings = settings;
            Owner = owner;
        }

        public BasicAbilitySettings SharedSettings { get; private set; }

        public Hero Owner { get; private set; }

        public bool IsActive { get; private set; }

        /// <summary>
        /// Settings hold milliseconds: the casting time runs first, then the active time (none when
        /// unset), as on the HUD ability button.
        /// </summary>
        public void Activate()
        {
            _disposables.Clear();
            IsActive = true;
            Raise(OnActivate);

            var castingTime = SharedSettings.CastingTime.Base * 0.001f;
            var activatedTime = SharedSettings.ActivatedTime.HasValue ? SharedSettings.ActivatedTime.Value.Base * 0.001f : 0f;

            Observable.Timer(TimeSpan.FromSeconds(castingTime)).Subscribe(_ =>
            {
                Raise(OnActivationFinished);
                Observable.Timer(TimeSpan.FromSeconds(activatedTime)).Subscribe(__ => Deactivate()).AddTo(_disposables);
            }).AddTo(_disposables);

            Owner.IsDead.Where(v => v).Subscribe(_ => Deactivate()).AddTo(_disposables);
            Owner.OnRespawned -= Reset;
            Owner.OnRespawned += Reset;
        }

        /// <summary>
        /// Only an active ability is deactivated, so a death after the active time changes nothing.
        /// </summary>
        public void Deactivate()
        {
            if (!IsActive)
            {
                return;
            }

            IsActive = false;
            _disposables.Clear();
            Raise(OnDeactivate);
        }

        public void Reset()
        {
            Owner.OnRespawned -= Reset;
            Deactivate();
            Raise(OnReset);
        }

        private static void Raise(Action handler)
        {
            if (handler != null)
            {
                handler();
            }
        }
    }
}
