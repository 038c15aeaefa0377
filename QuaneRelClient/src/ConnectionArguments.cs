using QuaneRel.Configuration;
using QuaneRel.Operations.Master;

namespace QuaneRel.Client
{
    /// <summary>
    /// What a QuaneRelClient connects with: the master server's "host:port" and what it tells the server about this client.
    /// </summary>
    public class ConnectionArguments
    {
        public string Host { get; set; }

        /// <summary>
        /// True: the client runs its own update loop thread; false: the host calls Update.
        /// </summary>
        public bool CreateGameLoopThread { get; set; }

        public ConfigurationPair[] ConfigurationPairs { get; set; }

        public string DeviceToken { get; set; }

        public ClientType ClientType { get; set; }
    }
}
