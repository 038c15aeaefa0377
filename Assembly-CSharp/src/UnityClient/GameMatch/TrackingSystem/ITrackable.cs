/*
 * Something a tracker follows: its position, forward direction and camera-visibility flag, plus
 * events for destruction and changes of tracker type.
 */
using System;
using UnityEngine;

namespace UnityClient.GameMatch.TrackingSystem
{
    public interface ITrackable
    {
        event Action OnDestroyed;
        event Action<TrackerType> OnTrackerTypeChanged;

        Vector3 Position { get; }
        Vector3 ForwardDirection { get; }
        bool VisibleInCamera { get; set; }
    }
}
