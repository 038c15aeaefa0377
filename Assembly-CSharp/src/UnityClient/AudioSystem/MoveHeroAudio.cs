/*
 * Plays footstep one-shots for a hero on a repeating timer. Configure subscribes to the hero's
 * surface and move changes. A move change restarts the timer through StartPlaySound. Each tick
 * calls Repeate, which asks the injected MoveAudioClipPool for a random clip matching the last
 * surface, the owner's weight and the move type. Surface changes only update the stored value, so
 * they take effect on the next tick.
 */
namespace UnityClient.AudioSystem
{
    using UnityClient.AudioSystem.Surface;

    using UnityClient.Heroes.Models;
    using UnityClient.Unsorted;
    using Uniject;
    using UnityEngine;
    using Ninject;
    using Logger = SimpleLogger.Logger;

    public class MoveHeroAudio : TestableComponent, IDestoyable, IInvokeRepeatable
    {
        private readonly IAudioSource _audioSource;

        private readonly float _runSoundRepeateTime;
        private readonly float _stepSoundRepeateTime;

        private readonly Uniject.Impl.UnityGameObject _unityObj;

        #region fields
        private Hero _owner;
        #endregion

        #region constructor
        public MoveHeroAudio(TestableGameObject obj, IAudioSource audioSource, float runSoundRepeateTime, float stepSoundRepeateTime) : base(obj)
        {
            Debug.LogError("++++++++++>>>>>>>>>>>>>>>>>>>>>> run : " + runSoundRepeateTime + " step : " + stepSoundRepeateTime);

            _audioSource = audioSource;
            _runSoundRepeateTime = runSoundRepeateTime;
            _stepSoundRepeateTime = stepSoundRepeateTime;
            // The object must be a UnityGameObject, because the timer runs through its invoke
            // methods; any other TestableGameObject fails this cast.
            _unityObj = (Uniject.Impl.UnityGameObject)obj;
        }
        #endregion

        [Inject]
        public MoveAudioClipPool MoveAudioClipPool { get; set; }

        #region private fields
        /// <summary>
        /// Holds the enum default until the first surface event.
        /// </summary>
        private SurfaceType _surfaceType;
        private MoveType _moveType;
        private AudioClip _currentAudioClip;

        #endregion

        public void Configure(Hero owner)
        {
            _owner = owner;
            _owner.OnSurfaceTypeChanged += owner_OnSurfaceTypeChanged;
            _owner.OnMoveTypeChanged += owner_OnMoveTypeChanged;
            Logger.Log("Configure owner " + owner.ActorId);
        }

        private void owner_OnSurfaceTypeChanged(SurfaceType surfaceType)
        {
            _surfaceType = surfaceType;
            Logger.Log("moveType = " + _moveType + ", surfaceType = " + _surfaceType);
        }

        private void owner_OnMoveTypeChanged(MoveType moveType)
        {
            // Stores the move type; the repeating timer changes only when StartPlaySound
            // runs, which happens right after.
            _moveType = moveType;
            Logger.Log("moveType = " + _moveType + ", surfaceType = " + _surfaceType);
            StartPlaySound();
        }

        private void StartPlaySound()
        {
            // Any running timer is cancelled first, so switching between Step and Run never leaves
            // two timers playing.
            _unityObj.CancelInvoke();
            if (_moveType == MoveType.Idle)
            {
                _audioSource.Stop();
            }
            else
            {
                float repeateTime = _moveType == MoveType.Run ? _runSoundRepeateTime : _stepSoundRepeateTime;
                // The delay equals the interval, so the first footstep comes one interval after
                // the move starts, not at once.
                _unityObj.StartInvokeRepeating(this, repeateTime, repeateTime);
            }
        }

        public void Repeate()
        {
            // Weight is read from the owner on every tick, so a weight change applies without an
            // event. A null clip plays nothing.
            _currentAudioClip = MoveAudioClipPool.GetRandomClipByParameters(_surfaceType, _owner.WeightType, _moveType);
            if (_currentAudioClip != null)
            {
                _audioSource.playOneShot(_currentAudioClip);
            }
        }

        public void Destroy()
        {
            _unityObj.CancelInvoke();
            _owner.OnSurfaceTypeChanged -= owner_OnSurfaceTypeChanged;
            _owner.OnMoveTypeChanged -= owner_OnMoveTypeChanged;
        }
    }
}
