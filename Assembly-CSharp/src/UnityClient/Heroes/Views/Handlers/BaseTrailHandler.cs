/*
 * Trail handler that plays and stops the HeroTrailManager found on the hero transform. Configure
 * must run first, because Start and Stop use the manager it finds and initializes.
 */
using SlimMath;
using Uniject;
using UnityClient.Common;

namespace UnityClient.Heroes.Views.Handlers
{
    public class BaseTrailHandler : ITrailHandler
    {
        private HeroTrailManager _trailManager;

        public BaseTrailHandler() {}

        public virtual void Configure(ITransform heroTr)
        {
            _trailManager = heroTr.ToUnityTransform().GetComponent<HeroTrailManager>();
            _trailManager.Init();
        }

        public virtual void Start(int strikeId)
        {
            _trailManager.Play(strikeId);
        }

        public virtual void Stop()
        {
            _trailManager.Stop();
        }
    }
}
