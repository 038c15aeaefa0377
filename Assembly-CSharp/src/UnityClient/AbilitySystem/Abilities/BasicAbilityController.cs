namespace UnityClient.AbilitySystem.Abilities
{
    /// <summary>
    /// Visual side of one ability use: reacts to the stages of its model with the ability's
    /// particle.
    /// </summary>
    public abstract class BasicAbilityController
    {
        protected BasicAbilityController(BasicAbilityModel model, UnityParticle particle)
        {
            Model = model;
            Particle = particle;

            Model.OnActivate += Model_Activate;
            Model.OnActivationFinished += Model_ActivationFinished;
            Model.OnDeactivate += Model_Deactivate;
            Model.OnReset += Model_Reset;
        }

        protected BasicAbilityModel Model { get; private set; }

        /// <summary>
        /// Null when no particle was found for the ability.
        /// </summary>
        public UnityParticle Particle { get; private set; }

        public void Activate()
        {
            Model.Activate();
        }

        protected abstract void Model_Activate();

        protected abstract void Model_ActivationFinished();

        protected abstract void Model_Deactivate();

        protected abstract void Model_Reset();
    }
}
