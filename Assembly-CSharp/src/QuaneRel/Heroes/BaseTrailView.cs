/*
 * Forwards trail playback to the HeroTrailManager component on a dummy transform's Unity object;
 * Configure must run first, because Play and Stop call the manager it finds and initializes.
 */
using QuaneRel.Client;
using UnityEngine;
using Uniject;

namespace QuaneRel.Heroes
{
    public class BaseTrailView
    {
        public BaseTrailView()
        {
        }

        private HeroTrailManager _trailManager;

        public virtual void Configure(ITransform dummyTransform)
        {
            _trailManager = dummyTransform.ToUnityTransform().GetComponent<HeroTrailManager>();
            _trailManager.Init();
        }

        public virtual void Play(int strikeId)
        {
            _trailManager.Play(strikeId);
        }

        public virtual void Stop()
        {
            _trailManager.Stop();
        }
    }
}
