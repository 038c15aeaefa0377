using UnityEngine;

namespace QuaneRel.Utils
{
    /// <summary>
    /// Throttles reloading of server data: a load is due once RELOAD_INTERVAL_SECONDS have passed
    /// since the last one, or when AllowLoad asks for the next one.
    /// </summary>
    public class LastLoadTimeHandler
    {
        private const float RELOAD_INTERVAL_SECONDS = 300f;

        private float _lastLoadTime = float.MinValue;
        private bool _loadAllowed = true;

        public bool CanLoad
        {
            get { return _loadAllowed || Time.realtimeSinceStartup - _lastLoadTime > RELOAD_INTERVAL_SECONDS; }
        }

        public void AllowLoad()
        {
            _loadAllowed = true;
        }

        public void SetLastLoadTimeToNow()
        {
            _lastLoadTime = Time.realtimeSinceStartup;
            _loadAllowed = false;
        }
    }
}
