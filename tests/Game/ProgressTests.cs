using System;
using System.Linq;
using Ninject;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Contexts.TopScreen;
using QuaneRel.Tests.Client;
using QuaneRel.UI.Menu.Tables;
using UI.Menu.DailyChallenges;
using UnityClient.TutorialSystem.Tutorial;
using UnityClient.UI;
using UnityEngine;
using Xunit;

namespace QuaneRel.Tests.Game
{
    /// <summary>
    /// The player's progress beside the matches, from the game's start: leaderboards and tournaments, challenges, the tutorial,
    /// and what the game does with its ads, analytics and achievements services.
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
        public void G20_ASmartChallengeDoneOnTheServerIsCollectedFromItsLineForItsReward()
        {
            using (var device = new Device())
            {
                Action<int> playMatch = id => _f.Server.CountSmartChallenges(id, SmartChallengeCategory.PlayMore);
                var idAndCoins = (int[])device.Start(typeof(ProgressStarts), nameof(ProgressStarts.SmartChallenges), _f.Server.MasterAddress, device.DataPath, playMatch);
                var user = _f.Server.GetUser(idAndCoins[0]);
                Assert.Equal(UserSmartChallengeStatus.Collected, user.SmartChallenges.Single(c => c.SmartChallenge.Id == 1).Status);
                Assert.Equal(idAndCoins[1] + 40, user.Coins);
            }
        }

        [Fact]
        public void G21_TheChestsTutorialStartsInTheMenuAndEachTapIsAStepUntilTheServerHasItFinished()
        {
            using (var device = new Device())
            {
                var id = (int)device.Start(typeof(ProgressStarts), nameof(ProgressStarts.Tutorial), _f.Server.MasterAddress, device.DataPath);
                var tutorial = _f.Server.GetUser(id).Tutorials.Single(t => t.TutorialType == TutorialType.FirstChest);
                Assert.True(tutorial.IsFinished);
                Assert.Equal(2, tutorial.Step);
            }
        }

        [Fact]
        public void G23_WithNoAdToShowTheEnergyPopupOffersNoneAndAWatchTapIsToldAdsAreUnavailableButARefillIsSoldForItsGoldPrice()
        {
            using (var device = new Device())
            {
                Action<int> drain = id => _f.Server.GetUser(id).SetPotions(1, DateTime.UtcNow);
                var id = (int)device.Start(typeof(ProgressStarts), nameof(ProgressStarts.NoAds), _f.Server.MasterAddress, device.DataPath, drain);
                Assert.Equal(5, _f.Server.GetUser(id).GetPotions(DateTime.UtcNow));
                Assert.Equal(50 - 4, _f.Server.GetUser(id).Gold);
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
            Assert.True(EngineHost.RunUntil(() => !top.UserTable.IsEmpty, 5));
            var user = NetworkManager.Instance.Client.User.DbEntity;
            var rows = top.UserTable.Items.Items.Cast<UserCellContext>().ToList();
            var mine = rows.Single(r => r.Data.rawData.Nickname == user.Nickname);
            Assert.Equal(rows.IndexOf(mine) + 1, mine.Data.Number);
            Assert.True(top.Visible);
            Assert.Equal(string.Empty, top.NoResultMessage);
            EngineHost.Quit();
        }

        /// <summary>
        /// The challenges panel with the new player's three smart challenges; the first (two battles, coins) is done on the
        /// server by two matches (playMatch) and collected from its line. Returns the user's id and coins before the collect.
        /// </summary>
        public static int[] SmartChallenges(string master, string dataPath, Action<int> playMatch)
        {
            Starts.InMenu(master, dataPath);
            var client = NetworkManager.Instance.Client;
            var stack = MenuViewModel.Instance.Kernel.Get<ChallengeStackContext>();
            Assert.Equal(new[] { 1, 2, 3 }, stack.Missions.Items.Select(m => m.UserChallengeData.SmartChallenge.Id));
            // the panel's views: each line's and the header's animator
            foreach (var mission in stack.Missions.Items)
            {
                mission.Animator = new GameObject("Line").AddComponent<Animator>();
            }
            MenuViewModel.Instance.Kernel.Get<HeaderContext>().AnimatorProperty.SetValue(new GameObject("Header").AddComponent<Animator>());
            Assert.False(string.IsNullOrEmpty(stack.RemainTime));
            // the menu's countdown (the timer the daily challenges popup and the store's offers are given) ticks down to its end
            var timer = MenuViewModel.Instance.Kernel.Get<UnityClient.Common.ITimer>();
            var elapsed = false;
            timer.OnElapsed += () => elapsed = true;
            timer.EnableStringReloading = true;
            timer.Run(TimeSpan.FromSeconds(2));
            Assert.True(EngineHost.RunUntil(() => timer.AsString == "1s ", 3));
            Assert.True(EngineHost.RunUntil(() => elapsed, 3));
            Assert.False(timer.Activated);
            var line = stack.Missions.GetItem(0);
            Assert.False(line.CanBeCollected);
            playMatch(client.User.Id);
            playMatch(client.User.Id);
            Assert.True(EngineHost.RunUntil(() => line.CanBeCollected, 5));
            var coins = client.User.DbEntity.Coins;
            line.Collect();
            Assert.True(EngineHost.RunUntil(() => line.Collected, 5));
            Assert.True(EngineHost.RunUntil(() => client.User.DbEntity.Coins == coins + 40, 5));
            // the game's own analytics count it (in the client storage) and the connection stays up
            Assert.True(EngineHost.RunUntil(() => CustomAnalyticsHandler.Instance.Data.CompletedDailyChallengesAmount == 1, 5));
            Assert.Equal(QuaneRel.Client.ClientState.Authenticated, client.State);
            var id = client.User.Id;
            EngineHost.Quit();
            return new[] { id, coins };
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
            Assert.Equal(1, tutorial.CurrentStep);
            Assert.NotEqual(first, context.Assistant.Message);
            context.OnFreeTap();
            Assert.False(tutorial.IsTutorialInProgress);
            Assert.False(context.Assistant.Visible);
            var user = NetworkManager.Instance.Client.User.DbEntity;
            Assert.True(EngineHost.RunUntil(() => user.Tutorials.Single(t => t.TutorialType == TutorialType.FirstChest).IsFinished, 5));
            var id = user.Id;
            EngineHost.Quit();
            return id;
        }

        public static int NoAds(string master, string dataPath, Action<int> drain)
        {
            Starts.InMenu(master, dataPath);
            var potions = MenuViewModel.Instance.Kernel.Get<RefillPotionPopup>();
            Assert.False(potions.CanWatchAd);
            potions.WatchAd();
            Assert.True(EngineHost.RunUntil(() => potions.DialogPopup.Visible, 2));
            Assert.Equal(Language.Get("AD_PROMOTION_TEMPORARY_UNAVALIABLE", "localization"), potions.DialogPopup.Description);

            // the potions used up on the server: the popup's refill, for its price in gold
            var user = NetworkManager.Instance.Client.User.DbEntity;
            drain(user.Id);
            Assert.Equal(4, potions.Price);
            potions.Refill();
            Assert.True(EngineHost.RunUntil(() => user.Gold == 50 - 4, 5));
            EngineHost.Quit();
            return user.Id;
        }
    }
}
