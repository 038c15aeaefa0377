/*
 * Charging effect handler whose members all do nothing; BaseAttackViewHandler uses it until a real
 * handler is assigned.
 */
using SlimMath;
using Uniject;

namespace UnityClient.Heroes.Views.Handlers
{
    public class DefaultChargingVfxHandler : IChargingVfxHandler
    {
        public DefaultChargingVfxHandler() {}

        public void Configure(ITransform heroTr)
        {
        }

        public void Start()
        {
        }

        public void Finish()
        {
        }

        public void Break()
        {
        }
    }
}
