/*
 * Tests that run each start on its own Device, passing the fixture server's master address. Top
 * opens the leaderboard and checks the player's row against its position in the list. Tutorial
 * taps through the FirstChest tutorial in the menu and returns the user's id. The test then uses
 * that id to check the tutorial record the server holds.
 */
using System.Linq;
using Ninject;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Contexts.TopScreen;
using QuaneRel.Tests.Client;
using QuaneRel.UI.Menu.Tables;
using UnityClient.TutorialSystem.Tutorial;
using UnityEngine;
using Xunit;

namespace QuaneRel.Tests.Game
{
    /// <summary>
    /// The player's progress beside the matches, from the game's start: leaderboards and tournaments, the tutorial.
    /// </summary>
    public class ProgressTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _f;

        public ProgressTests(ServerFixture f)
        {
            _f = f;
        }

        [Fact]
        public void G19_TheTopScreenListsThePlayersByRatingWithThePlayerAmongThem()
        {
            using (var device = new Device())
                device.Start(typeof(ProgressStarts), nameof(ProgressStarts.Top), _f.Server.MasterAddress, device.DataPath);
        }

        [Fact]
        public void G21_TheChestsTutorialStartsInTheMenuAndEachTapIsAStepUntilTheServerHasItFinished()
        {
            using (var device = new Device())
            {
                // The id that Tutorial returns comes back through Device.Start as an object and is
                // cast here.
                var id = (int)device.Start(typeof(ProgressStarts), nameof(ProgressStarts.Tutorial), _f.Server.MasterAddress, device.DataPath);
                var tutorial = _f.Server.GetUser(id).Tutorials.Single(t => t.TutorialType == TutorialType.FirstChest);
                Assert.True(tutorial.IsFinished);
                // Two taps have passed steps 0 and 1, so the stored step is 2.
                Assert.Equal(2, tutorial.Step);
            }
        }
    }

    /// <summary>
    /// The starts of ProgressTests, each run in a load context of its own (Device.Start).
    /// </summary>
    public static class ProgressStarts
    {
        public static void Top(string master, string dataPath)
        {
            Starts.InMenu(master, dataPath);
            var top = MenuViewModel.Instance.Kernel.Get<TopScreenContext>();
            Starts.Menu().MenuContext.OpenTop100();
            // The table fills only once the leaderboard data has arrived, so the test waits up to
            // 5 seconds.
            Assert.True(EngineHost.RunUntil(() => !top.UserTable.IsEmpty, 5));
            var user = NetworkManager.Instance.Client.User.DbEntity;
            var rows = top.UserTable.Items.Items.Cast<UserCellContext>().ToList();
            var mine = rows.Single(r => r.Data.rawData.Nickname == user.Nickname);
            // Number is 1-based: the row at index 0 must show Number 1, index 4 must show 5.
            Assert.Equal(rows.IndexOf(mine) + 1, mine.Data.Number);
            Assert.True(top.Visible);
            // An empty message means the list has results and no "no result" text is shown.
            Assert.Equal(string.Empty, top.NoResultMessage);
            EngineHost.Quit();
        }

        /// <summary>
        /// The chests tutorial of its data resources: it starts on entering the menu (no chest is being unlocked), its assistant
        /// tells each step, a tap passes it. Returns the user's id.
        /// </summary>
        public static int Tutorial(string master, string dataPath)
        {
            Starts.InMenu(master, dataPath);
            var tutorial = MenuViewModel.Instance.Kernel.Get<TutorialManager>();
            var context = MenuViewModel.Instance.Kernel.Get<TutorialContext>();
            Assert.True(EngineHost.RunUntil(() => tutorial.IsTutorialInProgress, 5));
            Assert.Equal("FirstChest", tutorial.CurrentName);
            Assert.True(context.Assistant.Visible);
            var first = context.Assistant.Message;
            Assert.False(string.IsNullOrEmpty(first));
            context.OnFreeTap();
            // The first tap moves the tutorial from step 0 to step 1 with a new assistant message.
            Assert.Equal(1, tutorial.CurrentStep);
            Assert.NotEqual(first, context.Assistant.Message);
            context.OnFreeTap();
            // The second tap is the last step, so the tutorial ends and the assistant hides.
            Assert.False(tutorial.IsTutorialInProgress);
            Assert.False(context.Assistant.Visible);
            var user = NetworkManager.Instance.Client.User.DbEntity;
            // The finished flag on the user's entity is set only after the server confirms, so it
            // is awaited.
            Assert.True(EngineHost.RunUntil(() => user.Tutorials.Single(t => t.TutorialType == TutorialType.FirstChest).IsFinished, 5));
            // The id is read before Quit, while the client's user entity is still in reach.
            var id = user.Id;
            EngineHost.Quit();
            return id;
        }
    }
}
