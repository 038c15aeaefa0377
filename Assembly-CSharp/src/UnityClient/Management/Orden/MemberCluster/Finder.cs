/*
 * Sends a guild-info request by name and handles the reply in a callback, opening the profile
 * panel with the guild as its argument or logging a warning.
 */
using Ninject;
using QuaneRel.Client;
using SimpleLogger;
using UnityClient.UI.Orden;

namespace UnityClient.Management.Orden.MemberCluster
{
    /// <summary>
    /// Looks a guild up by name and opens its profile panel when found.
    /// </summary>
    public class Finder
    {
        private readonly QuaneRelClient _client;

        public Finder(INetworkManager networkManager)
        {
            _client = networkManager.Client;
        }

        /// <summary>
        /// Set by property injection after construction, so it must be filled before any reply is
        /// handled.
        /// </summary>
        [Inject]
        public IOrdenWindowsHandler OrdenWindowsHandler { private get; set; }

        public void FindOrden(string name)
        {
            // Each call attaches its own handler to its own request, so several lookups can be in
            // flight at once.
            _client.MasterService.GuildService.RetrieveGuildInfo(name).OnReceived += result =>
            {
                // The panel opens only when a result arrived and that result reports itself valid.
                if (result.HasResult && result.Result.IsValid)
                {
                    OrdenWindowsHandler.ShowWindowByName("Panel - Orden profile", new object[] { result.Result });
                }
                else
                {
                    Logger.Log(Logger.Level.Warning, "Orden " + name + " not found");
                }
            };
        }
    }
}
