using Example;
using Ninject;
using QuaneRel.Client;
using QuaneRel.Tests.Client;
using UnityClient.Management;
using UnityClient.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace QuaneRel.Tests.Game
{
    /// <summary>
    /// The game from its start: the example's scenes under the engine stand-in, against the server stand-in on loopback.
    /// </summary>
    [Collection("Server")]
    public class StartTests
    {
        private readonly ServerFixture _f;

        public StartTests(ServerFixture f)
        {
            _f = f;
        }

        [Fact]
        public void G1_StartRunsFromTheLogoThroughTheAgeGateToTheMainMenu()
        {
            using (var device = new Device())
            {
                Assert.True((bool)device.Start(typeof(Starts), nameof(Starts.FirstStart), _f.Server.MasterAddress, device.DataPath));
            }
        }

        [Fact]
        public void G2_FirstStartRegistersANewAccountTheNextLogsInWithTheSavedToken()
        {
            using (var device = new Device())
            {
                var registered = (int)device.Start(typeof(Starts), nameof(Starts.ToMenu), _f.Server.MasterAddress, device.DataPath, true);
                var again = (int)device.Start(typeof(Starts), nameof(Starts.ToMenu), _f.Server.MasterAddress, device.DataPath, false);
                Assert.Equal(registered, again);
            }
        }
    }

    /// <summary>
    /// Starts of the game, each run in a load context of its own (Device.Start).
    /// </summary>
    public static class Starts
    {
        public static bool FirstStart(string master, string dataPath)
        {
            Boot(master, dataPath);
            var logo = Object.FindObjectOfType<ZalrizoLogoHandler>();
            Assert.NotNull(logo.Image.sprite);
            Assert.True(EngineHost.RunUntil(() => EngineHost.ActiveScene == "EntryPoint", 5));
            var connection = Main().ConnectionContext;
            Assert.True(EngineHost.RunUntil(() => connection.Underage.Visible, 5));
            Assert.True(connection.ConnectionSplash.Visible);
            Assert.NotNull(connection.ConnectionSplash.Splash);
            EngineHost.RunFrame();
            Assert.NotEqual("main", EngineHost.ActiveScene);

            connection.Underage.Age = 20;
            connection.Underage.Accept();
            var state = MenuViewModel.Instance.Kernel.Get<IApplicationStateConteroller>();
            Assert.True(EngineHost.RunUntil(() => state.Value == ApplicationState.Menu, 30));
            Assert.Equal("main", EngineHost.ActiveScene);
            Assert.Equal(ClientState.Authenticated, NetworkManager.Instance.Client.State);
            Assert.False(connection.ConnectionSplash.Visible);
            var windows = MenuViewModel.Instance.Kernel.Get<IWindowsHandler>();
            Assert.True(EngineHost.RunUntil(() => windows.Current != null && windows.Current.Type == WindowType.Main, 5));
            EngineHost.Quit();
            return true;
        }

        /// <summary>
        /// Runs a start to the main menu, accepting the age gate on the first one; returns the user's id.
        /// </summary>
        public static int ToMenu(string master, string dataPath, bool firstStart)
        {
            Boot(master, dataPath);
            Assert.True(EngineHost.RunUntil(() => MainEntryPoint.Instance, 5));
            var underage = Main().ConnectionContext.Underage;
            Assert.Equal(firstStart, underage.IsFirstStart);
            Assert.Equal(firstStart, !PlayerPrefs.HasKey("authToken"));
            if (firstStart)
            {
                Assert.True(EngineHost.RunUntil(() => underage.Visible, 5));
                underage.Age = 20;
                underage.Accept();
            }
            var state = MenuViewModel.Instance.Kernel.Get<IApplicationStateConteroller>();
            Assert.True(EngineHost.RunUntil(() => state.Value == ApplicationState.Menu, 30));
            Assert.True(PlayerPrefs.HasKey("authToken"));
            var id = NetworkManager.Instance.Client.User.Id;
            EngineHost.Quit();
            return id;
        }

        private static void Boot(string master, string dataPath)
        {
            EngineHost.DataPath = dataPath;
            Scenes.Register(master);
            SceneManager.LoadScene("Intro");
            EngineHost.RunFrame();
        }

        private static MainContext Main()
        {
            return (MainContext)MainEntryPoint.Instance.RootContext.GetContext();
        }
    }
}
