/*
 * Monk buff with two effects. On activation the main particle is bound to the owner and launched.
 * When activation finishes, a child explosion particle is bound and launched in the same way, and
 * each step then calls the base. On deactivation both particles are released only if the owner is
 * dead.
 */
using QuaneRel.Abilities;
using UnityClient.AbilitySystem;
using UnityClient.AbilitySystem.Abilities;

namespace QuaneRel.Heroes.Abilities.Monk
{
    public class ClearMind : Buff
    {
        readonly ExplosionParticle _buffParticle;

        public ClearMind(BasicAbilityModel model, UnityParticle particle) : base(model, particle)
        {
            if (particle != null)
            {
                _buffParticle = particle.GetComponentInChildren<ExplosionParticle>();
            }
        }

        protected override void Model_Activate()
        {
            if (Particle != null)
            {
                Particle.SetOwnerOrTarget(Model.Owner.Transform.ToUnityTransform());
                Particle.Launch(4f);
            }
            base.Model_Activate();
        }

        protected override void Model_ActivationFinished()
        {
            // Both must exist, so a missing child also skips this step even when the main particle
            // is present.
            if(Particle != null &&_buffParticle != null)
            {
                _buffParticle.SetOwnerOrTarget(Model.Owner.Transform.ToUnityTransform());
                _buffParticle.Launch(4f);
            }

            base.Model_ActivationFinished();
        }

        protected override void Model_Deactivate()
        {
            // A living owner keeps both effects. A dead one releases them together, and only when
            // both were found.
            if (Model.Owner.IsDead.Value)
            {
                if (Particle != null && _buffParticle != null)
                {
                    Particle.Release();
                    _buffParticle.Release();
                }
            }

            base.Model_Deactivate();
        }
    }
}
