using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using GameServer;
using QuaneRel.Client;
using QuaneRel.Configuration;
using QuaneRel.Shared;
using Xunit;

namespace QuaneRel.Tests.Client
{
    /// <summary>
    /// The server stand-in, started in-process on loopback with free ports, shared by the client tests (each test class
    /// runs in parallel with the others, with users of its own).
    /// </summary>
    public class ServerFixture
    {
        private static readonly Lazy<Server> Shared = new Lazy<Server>(() => StartServer(s => { }));

        public Server Server => Shared.Value;

        public QuaneRelClient NewClient(string host = null, bool noNearestServerCheck = true)
        {
            return new QuaneRelClient(new ConnectionArguments
            {
                Host = host ?? Server.MasterAddress,
                ConfigurationPairs = new ConfigurationPair[0],
                DeviceToken = "",
            }, noNearestServerCheck);
        }

        /// <summary>
        /// Another server on loopback, for tests that change its settings.
        /// </summary>
        public static Server StartServer(Action<Server> configure)
        {
            var data = DataFile.Load(Path.Combine(AppContext.BaseDirectory, "StaticData.json"));
            var server = new Server(data.StaticData) { NewUser = data.NewUser };
            configure(server);
            server.Start(new IPEndPoint(IPAddress.Loopback, 0), new IPEndPoint(IPAddress.Loopback, 0));
            return server;
        }

        /// <summary>
        /// A new user, registered and authenticated on the master.
        /// </summary>
        public QuaneRelClient Registered()
        {
            var client = NewClient();
            var result = client.ConnectWithRegister("DE", "tests");
            Await(client, result);
            Until(client, () => client.State == ClientState.Authenticated);
            return client;
        }

        /// <summary>
        /// Runs the client's updates (the host's part) until the condition holds; fails after a few seconds.
        /// </summary>
        public static void Until(QuaneRelClient client, Func<bool> condition, params QuaneRelClient[] others)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 5000, "timed out, client state " + client.State);
                client.Update();
                foreach (var other in others)
                    other.Update();
                System.Threading.Thread.Sleep(2);
            }
        }

        public static T Await<T>(QuaneRelClient client, IOperationResult<T> result, params QuaneRelClient[] others)
        {
            Until(client, () => result.HasResult, others);
            return result.Result;
        }
    }
}
