using System.Collections.Generic;
using UnityClient.Common;
using UnityEngine;

namespace UnityClient.AudioSystem.Surface
{
    /// <summary>
    ///  Class manage all created sound areas
    /// </summary>
    public class SurfaceSoundManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so it holds only the most recently awakened
        /// manager and is null after destroy.
        /// </summary>
        public static SurfaceSoundManager Instance;
        List<SurfaceSoundAreaHelper> _soundAreas = new List<SurfaceSoundAreaHelper>();

        public SurfaceSoundManager()
        {
        }

        void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Set all surface insteractors objects that must be tracked
        /// </summary>
        /// <param name="surfaceInteractors">Surface interactors.</param>
        public void SetSurfaceInteractors(List<ISurfaceInteractor> surfaceInteractors)
        {
            // Only areas already added receive the interactors; an area added later does not get
            // this list.
            foreach (var soundArea in _soundAreas)
            {
                soundArea.SetSurfaceInteractors(surfaceInteractors);
            }
        }

        /// <summary>
        /// Start tracking position of all surface interactors
        /// </summary>
        public void StartTraceHeroes()
        {
            // Tracking starts only for areas registered at this moment.
            foreach (var soundArea in _soundAreas)
            {
                soundArea.StartTracking();
            }
        }

        public void AddSoundArea(SurfaceSoundAreaHelper soundArea)
        {
            _soundAreas.Add(soundArea);
        }

        public void RemoveSoundArea(SurfaceSoundAreaHelper soundArea)
        {
            _soundAreas.Remove(soundArea);
        }

        void OnDestroy()
        {
            Instance = null;
        }
    }
}
