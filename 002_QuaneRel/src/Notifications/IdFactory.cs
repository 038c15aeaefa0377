namespace Notifications
{
    /// <summary>
    /// Gives each local notification of this run its own id.
    /// </summary>
    public static class IdFactory
    {
        private static int _lastId;

        public static int NextId
        {
            get { return ++_lastId; }
        }
    }
}
