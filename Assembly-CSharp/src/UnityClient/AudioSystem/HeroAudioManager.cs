/*
 * Groups a hero's combat and movement audio. The constructor places both components' objects under
 * this manager's object at its origin. Setting Owner moves the manager under the hero and
 * configures both components with it. Destroy passes on to both components, which ends their
 * subscriptions.
 */
using Uniject;
using UnityClient.Heroes.Models;
using UnityClient.Unsorted;
using UnityEngine;

namespace UnityClient.AudioSystem
{
    public class HeroAudioManager : TestableComponent, IHeroAudioManager, IConfigurable, IDestoyable
    {
        #region fields
        private readonly FightHeroAudio _fightHeroAudio;
        private readonly MoveHeroAudio _moveHeroAudio;
        #endregion

        #region constructor
        public HeroAudioManager(TestableGameObject obj,
            FightHeroAudio fightHeroAudio,
            MoveHeroAudio moveHeroAudio)
            : base(obj)
        {
            _fightHeroAudio = fightHeroAudio;
            _moveHeroAudio = moveHeroAudio;
            // Keeping both children at local zero puts every sound at this object's position.
            _fightHeroAudio.Obj.transform.Parent = obj.transform;
            _fightHeroAudio.Obj.transform.LocalPosition = Vector3.zero;
            _moveHeroAudio.Obj.transform.Parent = obj.transform;
            _moveHeroAudio.Obj.transform.LocalPosition = Vector3.zero;
        }
        #endregion

        #region public methods

        public Hero Owner
        {
            set
            {
                // The owner's Transform becomes the parent, so the audio follows the hero. Both
                // components must be configured here before Destroy can run.
                Obj.transform.Parent = value.Transform;
                _fightHeroAudio.Configure(value);
                _moveHeroAudio.Configure(value);
            }
        }
        #endregion

        #region private methods

        private void ConfigureAudioSource()
        {
        }
        #endregion

        public void Configure()
        {
            ConfigureAudioSource();
            // Sets local position, so the object stays at its parent's origin whatever the call order.
            Obj.transform.LocalPosition = Vector3.zero;
        }

        public void Destroy()
        {
            _fightHeroAudio.Destroy();
            _moveHeroAudio.Destroy();
        }
    }
}
