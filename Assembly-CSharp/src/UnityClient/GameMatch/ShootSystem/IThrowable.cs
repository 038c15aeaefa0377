/*
 * A projectile with a type and a minimum and maximum velocity. It is configured with an owner, a
 * target, a delay and a charge progress, then thrown. An event reports when it reaches its target.
 */
using System;
using UnityClient.Common;
using UnityClient.Heroes.Models;

namespace UnityClient.GameMatch.ShootSystem
{
    public interface IThrowable : ITransformable
    {
        event Action OnTargetReached;

        ThrowableObjectType Type { get; }
        float MinVelocity { get; }
        float MaxVelocity { get; }

        /// <summary>
        /// Both delay and chargingProgress default to 0 when the caller leaves them out.
        /// </summary>
        void Configure(Hero owner, IAimable target, float delay = 0f, float chargingProgress = 0f);

        Hero Owner { get; }
        IAimable Target { get; }
        void Throw();

        /// <summary>
        /// Starts the projectile's particles and animation.
        /// </summary>
        void Play();
    }
}
