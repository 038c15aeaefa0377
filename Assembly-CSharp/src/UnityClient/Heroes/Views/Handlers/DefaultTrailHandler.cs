/*
 * Trail handler whose members all do nothing; BaseAttackViewHandler uses it by default before a
 * real one is set.
 */
using Uniject;

namespace UnityClient.Heroes.Views.Handlers
{
    public class DefaultTrailHandler : ITrailHandler
    {
        public DefaultTrailHandler() {}

        public void Configure(ITransform heroTr)
        {
        }

        public void Start(int strikeId)
        {
        }

        public void Stop()
        {
        }
    }
}
