/*
 * Paladin targetable ability that, after the base activation, launches its particle, binds it to
 * the owner and detaches it from its parent. After base deactivation it releases the particle when
 * the owner is dead.
 */
using QuaneRel.Abilities;
using UnityClient.AbilitySystem;
using UnityClient.AbilitySystem.Abilities;

namespace QuaneRel.Heroes.Abilities.Paladin
{
    public class ShieldStun : TargetableAbility
    {
        readonly HitParticle _hitParticle;
        public ShieldStun(BasicAbilityModel model, UnityParticle particle) : base(model, particle)
        {
            _hitParticle = particle != null ? particle.GetComponentInChildren<HitParticle>() : null;
        }

        protected override void Model_Activate()
        {
            base.Model_Activate();
            if (Particle != null)
            {
                Particle.Launch(4f);
                Particle.SetOwnerOrTarget(Model.Owner.Transform.ToUnityTransform());
                // The particle is first bound to the owner and then removed from its parent.
                Particle.SetNullParent();
            }
        }

        protected override void Model_Deactivate()
        {
            // Unlike Sanctuary, the base deactivation runs here before the particle is released.
            base.Model_Deactivate();
            if (Particle != null && Model.Owner.IsDead.Value)
                Particle.Release();
        }
    }
}
