using System;
using System.Diagnostics;
using System.Linq;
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
        private static readonly Lazy<Server> Shared = new Lazy<Server>(() => StartServer());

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
        /// A server on loopback as the program starts it, with the command line's options (another one for tests that name some).
        /// </summary>
        public static Server StartServer(params string[] options)
        {
            return Program.Start(new[] { "127.0.0.1:0" }.Concat(options).ToArray());
        }

        /// <summary>
        /// A new user, registered and authenticated on the master (of the given server, else the shared one).
        /// </summary>
        public QuaneRelClient Registered(Server server = null)
        {
            var client = NewClient(server?.MasterAddress);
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
