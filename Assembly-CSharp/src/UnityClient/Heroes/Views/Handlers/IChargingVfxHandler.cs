/*
 * A charging effect tied to a hero transform; it can be started, finished or broken off.
 */
using Uniject;

namespace UnityClient.Heroes.Views.Handlers
{
    public interface IChargingVfxHandler
    {
        void Configure(ITransform heroTr);
        void Start();
        void Finish();
        void Break();
    }
}
