/*
 * Creates and runs hero abilities and decides whether one may be used. UseAbility asks the factory
 * for a controller, gives targeted shooting abilities the target and the dummy's shoot point, then
 * activates it. That controller is kept until the shoot handler reports a reached target, when its
 * particle is released and the reference dropped. CanUseAbility may emit NoTarget and checks stun
 * flags plus the two reactive gates. Configure must run before either method, and Destroy detaches
 * from the shoot handler.
 */
using UnityClient.AbilitySystem.Abilities;
using UnityClient.GameMatch.ShootSystem;
using QuaneRel.Heroes.Dummies;
using QuaneRel.Db.Model.AbilitySettings;
using QuaneRel.Abilities;
using SimpleLogger;
using UnityClient.Heroes.Models;
using UnityClient.Unsorted;
using UniRx;


namespace QuaneRel.Heroes.Controllers
{
    public class HeroAbilityController
    {
        public ReactiveProperty<bool> AllowUseAbilities = new ReactiveProperty<bool>();

        public ReactiveProperty<bool> UsingAbility = new ReactiveProperty<bool>();

        public ISubject<BasicAbilitySettings> NoTarget = new Subject<BasicAbilitySettings>(); 

        private readonly HeroShootHandler _heroShootHandler;
        private readonly AbilityFactory _factory;
        private Hero _owner;
        private BasicAbilityController _currentBasicAbilityController;
        private HeroDummy _dummy;

        public HeroAbilityController(HeroShootHandler heroShootHandler, AbilityFactory factory)
        {
            _heroShootHandler = heroShootHandler;
            _factory = factory;
            // This subscription stays attached until Destroy removes it.
            _heroShootHandler.OnTargetReached += ThrowableController_TargetReached;
        }

        public void Configure(Hero owner, HeroDummy dummy)
        {
            _owner = owner;
            _dummy = dummy;
        }

        public void UseAbility(BasicAbilitySettings settings, IAimable target)
        {
            // Each call replaces the previous controller reference, so a target-reached event
            // releases the particle of the most recent ability only.
            _currentBasicAbilityController = _factory.CreateAbility(settings, _owner);

            var targeted = _currentBasicAbilityController as TargetShootingAbility;
            if (targeted != null)
            {
                // Only abilities that are TargetShootingAbility get a target and shoot point;
                // other kinds activate without them.
                targeted.SetShootParameters(target, _dummy.ShootPoint);
            }

            _currentBasicAbilityController.Activate();
        }

        public bool CanUseAbility(BasicAbilitySettings settings, IAimable target)
        {
            var targetingAbilitySettings = settings as TargetingAbilitySettings;
            if (targetingAbilitySettings != null)
            {
                // For abilities with no target relation (None), a missing target raises NoTarget but does
                // not by itself block use.
                if (targetingAbilitySettings.ApplicableTargets == TargetRelationsType.None)
                {
                    //если цель не выбрана, то покажем просьбу выбрать ее
                    if (target == null)
                    {
                        NoTarget.OnNext(settings);
                    }
                }
            }

            // Returns true only when the owner is neither stunned nor cast-stunned,
            // AllowUseAbilities is true and no ability is in use.
            return !_owner.Stunned && !_owner.CastStunned && AllowUseAbilities.Value && !UsingAbility.Value;
        }

        public void Destroy()
        {
            _heroShootHandler.OnTargetReached -= ThrowableController_TargetReached;
        }

        private void ThrowableController_TargetReached(IAimable target)
        {
            Logger.Log<HeroShootHandler>("ThrowableController_TargetReached -> target ActorId = " + (target == null ? "null" : target.ActorId.ToString()));
            _currentBasicAbilityController.Particle.Release();
            _currentBasicAbilityController = null;
        }
    }
}
