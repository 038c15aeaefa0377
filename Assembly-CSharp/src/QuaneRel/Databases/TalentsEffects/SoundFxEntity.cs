using System;
using QuaneRel.Databases.Base;
using UnityEngine;

namespace QuaneRel.Databases.TalentsEffects
{
    /// <summary>
    /// A sound effect; a volume or pinch of 0 or less plays at 1.
    /// </summary>
    [Serializable]
    public struct SoundFxEntity : IDatabaseEntity
    {
        public int Id;
        public AudioClip Clip;
        public float Delay;
        public float Volume;
        public float Pinch;
    }
}
