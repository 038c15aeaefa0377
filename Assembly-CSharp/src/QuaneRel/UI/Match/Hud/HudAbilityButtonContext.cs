/*
 * Backs one ability button in the match HUD. Configure stores the ability settings and the subject
 * that receives uses, then loads the button icon. Use pushes the settings into that subject unless
 * a cooldown is running. StartCooldown converts millisecond settings to seconds and waits out
 * casting plus activation time. InternalStartCooldown then counts the cooldown down each frame
 * into Cooldown (1 falling to 0) and AbilityTime (rounded seconds, -1 when idle). Every timer and
 * per-frame subscription lives in one CompositeDisposable, which Destroy clears.
 */
using System;
using EZData;
using QuaneRel.Db.Model.AbilitySettings;
using QuaneRel.Utils;
using UniRx;
using UnityEngine;
using SimpleLogger;
using QuaneRel.Db.Model.EffectSettings;

namespace QuaneRel.UI.Match.Hud
{
    public class HudAbilityButtonContext : EZData.Context
    {
        private BasicAbilitySettings _settings;

        /// <summary>
        /// Receives the settings each time Use is accepted; whoever subscribes to it acts on the
        /// ability.
        /// </summary>
        private ISubject<BasicAbilitySettings> _abilityUsed;

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        private const string ABILITY_TEXTURES_PATH = "UI/ability_icons/Retina";

        private readonly Property<float> _privateCooldownProperty = new Property<float>();

        public Property<float> CooldownProperty
        {
            get
            {
                return _privateCooldownProperty;
            }
        }

        public float Cooldown
        {
            get
            {
                return CooldownProperty.GetValue();
            }
            set
            {
                CooldownProperty.SetValue(value, force: false);
            }
        }

        /// <summary>
        /// Starts at -1, meaning no countdown is shown; the end-of-cooldown timer resets it to -1.
        /// </summary>
        private readonly Property<int> _privateAbilityTimeProperty = new Property<int>(-1);

        public Property<int> AbilityTimeProperty
        {
            get
            {
                return _privateAbilityTimeProperty;
            }
        }

        public int AbilityTime
        {
            get
            {
                return AbilityTimeProperty.GetValue();
            }
            set
            {
                AbilityTimeProperty.SetValue(value, force: false);
            }
        }

        private readonly Property<Sprite> _privateAbilityIconProperty = new Property<Sprite>();

        public Property<Sprite> AbilityIconProperty
        {
            get
            {
                return _privateAbilityIconProperty;
            }
        }

        public Sprite AbilityIcon
        {
            get
            {
                return AbilityIconProperty.GetValue();
            }
            set
            {
                AbilityIconProperty.SetValue(value, force: false);
            }
        }

        private readonly Property<Shader> _privateAbilityIconShaderProperty = new Property<Shader>();

        public Property<Shader> AbilityIconShaderProperty
        {
            get
            {
                return _privateAbilityIconShaderProperty;
            }
        }

        public Shader AbilityIconShader
        {
            get
            {
                return AbilityIconShaderProperty.GetValue();
            }
            set
            {
                AbilityIconShaderProperty.SetValue(value, force: false);
            }
        }

        private readonly Property<int> _privateManaCostProperty = new Property<int>();

        public Property<int> ManaCostProperty
        {
            get
            {
                return _privateManaCostProperty;
            }
        }

        public int ManaCost
        {
            get
            {
                return ManaCostProperty.GetValue();
            }
            set
            {
                ManaCostProperty.SetValue(value, force: false);
            }
        }

        private readonly Property<float> _privateManaProgressProperty = new Property<float>();

        public Property<float> ManaProgressProperty
        {
            get
            {
                return _privateManaProgressProperty;
            }
        }

        public float ManaProgress
        {
            get
            {
                return ManaProgressProperty.GetValue();
            }
            set
            {
                ManaProgressProperty.SetValue(value, force: false);
            }
        }

        public HudAbilityButtonContext()
        {
        }

        public void Configure(
            BasicAbilitySettings settings,
            ISubject<BasicAbilitySettings> abilityUsed)
        {
            _settings = settings;
            _abilityUsed = abilityUsed;
            AbilityIcon = TextureLoader.GetAbilityIcon(settings.DbEntity);
        }

        public void StartCooldown()
        {
            Logger.Log<HudAbilityButtonContext>("StartCooldown -> Ability " + _settings.DbEntity.Name);

            // Settings are in milliseconds, e.g. a cooldown of 5000 becomes 5 s, and a cast of 500
            // plus activation of 1000 gives a 1.5 s delay before counting starts.
            var cooldown = _settings.DbEntity.TryGetLevelActive(0).Cooldown * 0.001f;
            var durationTime = _settings.CastingTime.Base * 0.001f;
            var activatedTime = _settings.ActivatedTime.Value.Base * 0.001f;

            // A zero or negative cooldown returns before the flag is set, so Use is never blocked
            // for such abilities.
            if (cooldown <= 0.0f)
            {
                return;
            }

            // The flag is set now rather than when counting starts, so Use is refused during the
            // casting and activation delay as well.
            _isInCooldown = true;
            Observable
                .Timer(TimeSpan.FromSeconds(durationTime + activatedTime))
                .Subscribe(_ => { InternalStartCooldown(cooldown); })
                .AddTo(_disposables);
        }

        private void InternalStartCooldown(float cooldown)
        {   
            _abilityCooldownTimeLeft = cooldown;
            Cooldown = 1.0f;
            // Clearing disposes the already-fired delay timer and any earlier countdown before new
            // subscriptions are added; the composite stays usable after Clear.
            _disposables.Clear();
            AbilityTime = Mathf.RoundToInt(_abilityCooldownTimeLeft);
            Observable
                .EveryUpdate()
                .Where(x => _isInCooldown)
                .Subscribe(count =>
                {
                    // E.g. with a 5 s cooldown, after 1.2 s the time left is 3.8, Cooldown is 0.76
                    // and AbilityTime is 4. Frame steps can push the time left slightly below zero
                    // before the end timer fires.
                    _abilityCooldownTimeLeft -= Time.deltaTime;
                    Cooldown = _abilityCooldownTimeLeft / cooldown;
                    AbilityTime = Mathf.RoundToInt(_abilityCooldownTimeLeft);
                })
                .AddTo(_disposables);
            // When the full cooldown has passed, this callback clears every subscription,
            // including the per-frame counter and itself, and restores the idle values.
            Observable
                .Timer(TimeSpan.FromSeconds(cooldown))
                .Subscribe(_ =>
                {
                    AbilityTime = -1;
                    _disposables.Clear();
                    Cooldown = 0.0f;
                    _isInCooldown = false;
                })
                .AddTo(_disposables);
        }

        private float _abilityCooldownTimeLeft;

        public void Use()
        {
            Logger.Log<HudAbilityButtonContext>("Use -> Ability " + _settings.DbEntity.Name + ", in cooldown = " + _isInCooldown);

            if (_isInCooldown)
            {
                return;
            }

            // Counts accepted uses only; calls refused during a cooldown do not increment it.
            _useCount += 1;
            _abilityUsed.OnNext(_settings);
        }

        private bool _isInCooldown;

        /// <summary>
        /// Stops any pending delay, countdown or end timer without resetting _isInCooldown or the
        /// displayed values.
        /// </summary>
        public void Destroy()
        {
            _disposables.Clear();
        }

        private int _useCount;
    }
}
