/*
 * Follows one trackable and has a tracker type. It is updated with a position and the main camera,
 * and its OnUpdate event passes both.
 */
using System;
using UnityEngine;

namespace UnityClient.GameMatch.TrackingSystem
{
    public interface ITracker
    {
        ITrackable Trackable { get; }
        TrackerType Type { get; }
        event Action<Vector3, Camera> OnUpdate;

        void Update(Vector3 position, Camera mainCamera);
    }
}
