using System;
using UnityEngine;

namespace QuaneRel.Databases.TalentsEffects
{
    /// <summary>
    /// Projectile of a talent effect: the visual effect id, start delay and lifetime in seconds,
    /// speed factor and start offset. All-default values mean no projectile.
    /// </summary>
    [Serializable]
    public struct VFXProjectile
    {
        public int Id;
        public float Delay;
        public float Duration;
        public float Force;
        public Vector3 Offset;
    }
}
