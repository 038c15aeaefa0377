/*
 * Creates a screen marker for each tracker held by an ITrackerManager and drives their updates
 * every frame. Configure places one UITracker under this object for each tracker, and when a
 * tracked object is destroyed it removes the tracker and its marker together. Update passes the
 * main camera to the manager each frame once both are available.
 */
using QuaneRel.Client;
using UnityClient.GameMatch.TrackingSystem;
using UnityEngine;

namespace QuaneRel.UI.TrackingSystem
{
    public class UIEnemyTracking : MonoBehaviour
    {
        /// <summary>
        /// Awake overwrites this with the latest instance, so only the most recently awakened
        /// tracker UI can be reached here.
        /// </summary>
        public static UIEnemyTracking singleton;
        public UITracker TrackerPrefab;
        public SideMode Mode;
        
        private ITrackerManager _enemyTrackingManager;
        private Camera mainCamera;
        private bool _configured;

        public Vector2 Offsets { get; set; }

        private void Awake()
        {
            singleton = this;
        }

        public bool Configured { get { return _configured; } }

        /// <summary>
        /// Each call adds a new marker for every tracker the manager holds at that moment, and
        /// keeps the manager for Update.
        /// </summary>
        public void Configure(ITrackerManager enemyTrackingManager)
        {
            _enemyTrackingManager = enemyTrackingManager;
            
            foreach (var tracker in _enemyTrackingManager.Trackers)
            {
                UITracker t = Instantiate(TrackerPrefab);
                t.gameObject.transform.parent = transform;
                t.Tracker = tracker;
                t.Mode = Mode;

                // When the tracked object is destroyed, its tracker is dropped from the manager
                // and the marker's game object is destroyed with it.
                t.Tracker.Trackable.OnDestroyed += () => { _enemyTrackingManager.RemoveTracker(t.Tracker); Destroy(t.gameObject); };
            }

            _configured = true;
        }

        private void Update()
        {
            // Camera.main is looked up on each frame until one is found, then cached; frames
            // without a camera skip the update.
            if (mainCamera == null)
            {
                mainCamera = Camera.main;
                if (mainCamera == null)
                {
                    return;
                }
            }
            
            //if trackers are set up, update their position
            if (_enemyTrackingManager != null)
            {
                _enemyTrackingManager.UpdateTrackers(mainCamera);
            }
        }
    }
}
