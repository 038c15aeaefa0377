using System.Collections.Generic;
using UnityEngine;

namespace UnityClient.GameMatch.TrackingSystem
{
    /// <summary>
    /// Keeps the trackers of a match and moves them each frame; the player's own trackable is not
    /// tracked.
    /// </summary>
    public class TrackerManager : ITrackerManager
    {
        private readonly List<ITracker> _trackers = new List<ITracker>();
        private ITrackable _player;

        public List<ITracker> Trackers
        {
            get { return _trackers; }
        }

        public SideMode Mode { get; private set; }

        public void Configure(ITrackable player, SideMode mode)
        {
            _player = player;
            Mode = mode;
        }

        public void AddTracker(ITracker tracker)
        {
            if (tracker.Trackable == _player || _trackers.Contains(tracker))
            {
                return;
            }
            _trackers.Add(tracker);
        }

        public void RemoveTracker(ITracker tracker)
        {
            _trackers.Remove(tracker);
        }

        /// <summary>
        /// A trackable counts as visible when it is in front of the camera and inside its view.
        /// </summary>
        public void UpdateTrackers(Camera mainCamera)
        {
            for (int i = 0; i < _trackers.Count; i++)
            {
                var trackable = _trackers[i].Trackable;
                var viewport = mainCamera.WorldToViewportPoint(trackable.Position);
                trackable.VisibleInCamera = viewport.z > 0 && viewport.x >= 0 && viewport.x <= 1 && viewport.y >= 0 && viewport.y <= 1;
                _trackers[i].Update(trackable.Position, mainCamera);
            }
        }
    }
}
