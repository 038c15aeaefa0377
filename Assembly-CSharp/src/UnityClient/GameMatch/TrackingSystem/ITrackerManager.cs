/*
 * Holds the trackers for a player. It is configured with the player and a side mode. It adds and
 * removes trackers and updates them against the main camera.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UnityClient.GameMatch.TrackingSystem
{
    public interface ITrackerManager
    {
        List<ITracker> Trackers { get; }

        void Configure(ITrackable player, SideMode mode);
        void AddTracker(ITracker tracker);
        void UpdateTrackers(Camera mainCamera);
        void RemoveTracker(ITracker tracker);
    }
}
