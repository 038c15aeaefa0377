using System;
using Example;
using Ninject;
using QuaneRel.Client;
using QuaneRel.Tests.Client;
using UnityClient.Connection.Reconnect;
using UnityClient.Management;
using UnityClient.TutorialSystem.Tutorial;
using UnityClient.UI;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;
using Xunit;

namespace QuaneRel.Tests.Game
{
    /// <summary>
    /// The game from its start: the example's scenes under the engine stand-in, against the server stand-in on loopback.
    /// </summary>
    public class StartTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _f;

        public StartTests(ServerFixture f)
        {
            _f = f;
        }

        [Fact]
        public void G1_StartGoesFromTheLogoThroughTheAgeGateToTheMainMenu()
        {
            using (var device = new Device())
                device.Start(typeof(Starts), nameof(Starts.FirstStart), _f.Server.MasterAddress, device.DataPath);
        }

        [Fact]
        public void G2_FirstStartRegistersTheNextLogsInWithTheSavedTokenAndALostConnectionReconnects()
        {
            using (var device = new Device())
            using (var network = new Network(_f.Server.MasterAddress))
            {
                var registered = (int)device.Start(typeof(Starts), nameof(Starts.ToMenu), network.Address, device.DataPath, true, null);
                var again = (int)device.Start(typeof(Starts), nameof(Starts.ToMenu), network.Address, device.DataPath, false, (Action)network.Cut);
                Assert.Equal(registered, again);
            }
        }
    }

    /// <summary>
    /// Starts of the game, each run in a load context of its own (Device.Start).
    /// </summary>
    public static class Starts
    {
        public static void FirstStart(string master, string dataPath)
        {
            Boot(master, dataPath);
            Assert.Equal("Intro", EngineHost.ActiveScene);
            Assert.NotNull(Object.FindObjectOfType<ZalrizoLogoHandler>().Image.sprite);
            Assert.True(EngineHost.RunUntil(() => EngineHost.ActiveScene == "EntryPoint", 5));
            var connection = Menu().ConnectionContext;
            Assert.True(EngineHost.RunUntil(() => connection.Underage.Visible, 5));
            Assert.True(connection.ConnectionSplash.Visible);
            Assert.NotNull(connection.ConnectionSplash.Splash);
            EngineHost.RunUntil(() => false, 1);
            Assert.Equal("EntryPoint", EngineHost.ActiveScene);

            PassFirstStartGates(connection);
            var state = MenuViewModel.Instance.Kernel.Get<IApplicationStateConteroller>();
            Assert.True(EngineHost.RunUntil(() => state.Value == ApplicationState.Menu, 30));
            Assert.Equal("main", EngineHost.ActiveScene);
            Assert.Equal(ClientState.Authenticated, NetworkManager.Instance.Client.State);
            Assert.False(connection.ConnectionSplash.Visible);
            var windows = MenuViewModel.Instance.Kernel.Get<IWindowsHandler>();
            Assert.Equal(WindowType.Main, windows.Current.Type);
            EngineHost.Quit();
        }

        /// <summary>
        /// Runs a start to the main menu, passing the first start's gates; then, if given, loses the connection and waits for
        /// the reconnection. Returns the user's id.
        /// </summary>
        public static int ToMenu(string master, string dataPath, bool firstStart, Action loseConnection)
        {
            InMenu(master, dataPath, firstStart);
            Assert.True(PlayerPrefs.HasKey("authToken"));
            var client = NetworkManager.Instance.Client;
            var id = client.User.Id;
            if (loseConnection != null)
            {
                var reconnected = false;
                MenuViewModel.Instance.Kernel.Get<ReconnectManager>().OnAuthenticated += () => reconnected = true;
                loseConnection();
                Assert.True(EngineHost.RunUntil(() => client.State == ClientState.Disconnected, 5));
                Assert.True(EngineHost.RunUntil(() => reconnected, 20));
                Assert.Equal(ClientState.Authenticated, client.State);
                Assert.Equal(id, client.User.Id);
            }
            EngineHost.Quit();
            return id;
        }

        /// <summary>
        /// Starts the game and runs it to the main menu, authenticated (on a first start passing its gates); the game goes on running
        /// in this load context until the caller quits it (EngineHost.Quit).
        /// </summary>
        public static void InMenu(string master, string dataPath, bool firstStart = true)
        {
            Boot(master, dataPath);
            Assert.True(EngineHost.RunUntil(() => MainEntryPoint.Instance, 5));
            Assert.Equal(firstStart, !PlayerPrefs.HasKey("authToken"));
            if (firstStart)
            {
                PassFirstStartGates(Menu().ConnectionContext);
            }
            var state = MenuViewModel.Instance.Kernel.Get<IApplicationStateConteroller>();
            Assert.True(EngineHost.RunUntil(() => state.Value == ApplicationState.Menu, 30));
        }

        internal static void Boot(string master, string dataPath)
        {
            EngineHost.DataPath = dataPath;
            Scenes.Register(master);
            SceneManager.LoadScene("Intro");
            EngineHost.RunFrame();
        }

        // an adult's age, then no restoring of progress from a social account: a new account
        internal static void PassFirstStartGates(ConnectionContext connection)
        {
            Assert.True(EngineHost.RunUntil(() => connection.Underage.Visible, 5));
            connection.Underage.Age = 20;
            connection.Underage.Accept();
            Assert.True(EngineHost.RunUntil(() => connection.DialogPopup.Visible, 10));
            connection.DialogPopup.SecondOptionClick();
        }

        public static MainContext Menu()
        {
            return (MainContext)MainEntryPoint.Instance.RootContext.GetContext();
        }

        /// <summary>
        /// The chests tutorial, running since the menu opened, passed by its two taps, so that a tutorial triggered later starts at
        /// once; returns the tutorials' manager.
        /// </summary>
        public static TutorialManager PassChestsTutorial()
        {
            var tutorial = MenuViewModel.Instance.Kernel.Get<TutorialManager>();
            Assert.True(EngineHost.RunUntil(() => tutorial.CurrentName == "FirstChest", 5));
            MenuViewModel.Instance.Kernel.Get<TutorialContext>().OnFreeTap();
            MenuViewModel.Instance.Kernel.Get<TutorialContext>().OnFreeTap();
            Assert.False(tutorial.IsTutorialInProgress);
            return tutorial;
        }
    }
}
