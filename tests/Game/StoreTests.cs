/*
 * Drives the game's menu, store, chest screen and victory popup from the test process through the
 * engine host. Each test calls Device.Start with one of the StoreStarts methods. That method boots
 * the game with Starts.InMenu, taps through the screens, checks what the client shows, quits the
 * engine and returns the user's id or the header's values. The test then reads the same user from
 * the server fixture and checks what the server kept, so each purchase is checked on both sides.
 * The gem sums in the asserts start from the 500 coins and 50 gems that a new account's header
 * shows in G10.
 */
using System.Linq;
using Ninject;
using QuaneRel.Chests;
using QuaneRel.Common.Shared;
using QuaneRel.Store;
using QuaneRel.Tests.Client;
using QuaneRel.UserInfo;
using UnityClient.GameMatch;
using UnityClient.Management;
using UnityEngine;
using Xunit;

namespace QuaneRel.Tests.Game
{
    /// <summary>
    /// The store, chests and currencies from the main menu, as the player goes.
    /// </summary>
    public class StoreTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// One server serves every test in this class; each test still works on an account of its
        /// own, because each registers anew.
        /// </summary>
        private readonly ServerFixture _f;

        public StoreTests(ServerFixture f)
        {
            _f = f;
        }

        [Fact]
        public void G8_AChestUnlocksAndOpensForGemsIntoTheCollectPopup()
        {
            // A new Device has an empty data path, so there is no saved authToken, and InMenu's
            // first-start check registers a fresh account.
            using (var device = new Device())
            {
                // Device.Start returns the static method's result as an object; here it is unboxed
                // to the user's id.
                var id = (int)device.Start(typeof(StoreStarts), nameof(StoreStarts.UnlockAndOpenChest), _f.Server.MasterAddress, device.DataPath);
                var user = _f.Server.GetUser(id);
                Assert.Empty(user.Chests);
                // Server gems are 50 at the start, minus 4 for the store chest, minus 3 to open it
                // at once for crystals.
                Assert.Equal(50 - 4 - 3, user.Gold);
                // Coins are 500 plus the chest's coins. Only the client knew that amount
                // (chest.Coins), so the server side is checked against a range.
                Assert.InRange(user.Coins, 510, 520);
            }
        }

        [Fact]
        public void G9_StoreSellsCoinsAChestAndTalentCardsForGems()
        {
            using (var device = new Device())
            {
                var id = (int)device.Start(typeof(StoreStarts), nameof(StoreStarts.BuyInStore), _f.Server.MasterAddress, device.DataPath);
                var user = _f.Server.GetUser(id);
                // One coin pack turns 500 coins into 700 for 5 gems. Then the chest costs 4 gems
                // and the ability 8 talent card costs 2, leaving 39.
                Assert.Equal(700, user.Coins);
                Assert.Equal(50 - 5 - 4 - 2, user.Gold);
                Assert.Single(user.Chests);
                Assert.Equal(1, user.Abilities.Single(a => a.AbilityId == 8).Cards);
            }
        }

        [Fact]
        public void G9_WithTooFewGemsACoinPackOffersTheSmallestGemPackWhosePaymentIsRefused()
        {
            using (var device = new Device())
            {
                var id = (int)device.Start(typeof(StoreStarts), nameof(StoreStarts.GemPackRefused), _f.Server.MasterAddress, device.DataPath);
                var user = _f.Server.GetUser(id);
                // Nine coin packs at 5 gems and two talent cards at 2 gems leave 1 gem. The
                // refused gem pack changes neither currency and counts no in-app purchase.
                Assert.Equal(50 - 9 * 5 - 2 * 2, user.Gold);
                Assert.Equal(500 + 9 * 200, user.Coins);
                Assert.Equal(0, user.TotalIapsMade);
            }
        }

        [Fact]
        public void G10_TheCurrenciesHeaderShowsThePurseKeptOnTheServerAtTheNextStart()
        {
            using (var device = new Device())
            {
                // Both starts share one Device and so one data path. The second start therefore
                // finds the token the first one saved and logs into the same account; InMenu
                // asserts exactly this through firstStart false.
                var header = (int[])device.Start(typeof(StoreStarts), nameof(StoreStarts.Header), _f.Server.MasterAddress, device.DataPath, true);
                // The header is read before the first start buys its coin pack, so it shows a new
                // account's purse.
                Assert.Equal(new[] { 500, 50 }, header);
                header = (int[])device.Start(typeof(StoreStarts), nameof(StoreStarts.Header), _f.Server.MasterAddress, device.DataPath, false);
                // At the second start the server's purse already includes that coin pack: 200 more
                // coins and 5 fewer gems.
                Assert.Equal(new[] { 700, 45 }, header);
            }
        }
    }

    /// <summary>
    /// The chest a finished match gives, on a server of its own whose matches fill with bots at once.
    /// </summary>
    public class VictoryChestTests : IClassFixture<MatchServer>
    {
        /// <summary>
        /// A separate server fixture whose static data the tests below change in place.
        /// </summary>
        private readonly MatchServer _f;

        public VictoryChestTests(MatchServer f)
        {
            _f = f;
        }

        [Fact]
        public void G8_AFinishedMatchGivesAVictoryChestShownInTheMenuAndKeptOnTheServer()
        {
            // The fixture and its static data are shared by both tests and persist between them,
            // so each test sets both values itself rather than relying on what the other left.
            _f.Server.StaticData.Maps["Arena"].MatchTimeMax = 3000;
            // Four bonus chest slots leave room for the match's chest, so the victory popup
            // reports a free slot.
            _f.Server.StaticData.ChestSlotsCountBonus = 4;
            using (var device = new Device())
            {
                var id = (int)device.Start(typeof(StoreStarts), nameof(StoreStarts.VictoryChest), _f.Server.MasterAddress, device.DataPath, true);
                var user = _f.Server.GetUser(id);
                // ChestTypeId is nullable; Value throws if the server stored a chest without a
                // type.
                Assert.True(_f.Server.StaticData.ChestTypes[user.Chests.Single().ChestTypeId.Value].IsVictorious);
                Assert.Equal(1, user.VictoryChestsCounter);
            }
        }

        [Fact]
        public void G8_WithNoChestSlotFreeThePopupShowsAStandInChestAndNoneIsGiven()
        {
            _f.Server.StaticData.Maps["Arena"].MatchTimeMax = 3000;
            // With no bonus slots, VictoryChest is run with slotFree false: the popup still names
            // a victorious chest type, but the server adds no chest and counts no victory chest.
            _f.Server.StaticData.ChestSlotsCountBonus = 0;
            using (var device = new Device())
            {
                var id = (int)device.Start(typeof(StoreStarts), nameof(StoreStarts.VictoryChest), _f.Server.MasterAddress, device.DataPath, false);
                Assert.Empty(_f.Server.GetUser(id).Chests);
                Assert.Equal(0, _f.Server.GetUser(id).VictoryChestsCounter);
            }
        }
    }

    /// <summary>
    /// Starts of the game for the store tests, each in a load context of its own (Device.Start).
    /// </summary>
    public static class StoreStarts
    {
        public static int UnlockAndOpenChest(string master, string dataPath)
        {
            var store = OpenStore(master, dataPath);
            var tutorial = Starts.PassChestsTutorial();
            var chests = Kernel.Get<ChestManager>();
            store.OpenChestTab();
            // The first store chest costs 4 gems and arrives victorious and locked, as the next
            // asserts check.
            store.ChestTab.Chests.GetItem(0).Purchase();
            Assert.True(EngineHost.RunUntil(() => chests.UserChests.Any(), 5));
            var chest = chests.UserChests.Single();
            Assert.True(chest.ChestType.IsVictorious);
            Assert.Equal(ChestLockStatusType.Locked, chests.GetChestStatus(chest));

            // the chests button, then the chest tapped in its slot
            Kernel.Get<MenuContext>().OpenChest();
            var screen = Kernel.Get<MenuContext>().ChestScreen;
            screen.GetChestFromSlot(chest).ShowDetails();
            Assert.True(screen.UnlockChestPopup.Visible);
            screen.UnlockChestPopup.StartUnlocking();
            // OpenForCrystals is only pressed once the chest's status has reached Unlocking.
            Assert.True(EngineHost.RunUntil(() => chests.GetChestStatus(chest) == ChestLockStatusType.Unlocking, 5));
            screen.UnlockChestPopup.OpenForCrystals();
            Assert.True(EngineHost.RunUntil(() => screen.CollectChestContent.Visible, 5));
            Assert.False(screen.UnlockChestPopup.Visible);
            Assert.Empty(chests.UserChests);
            // After opening, the client shows 43 gems, the same value the test later finds on the
            // server.
            Assert.Equal(50 - 4 - 3, Kernel.Get<MenuContext>().UserCurrency.Gems);
            Assert.Equal(500 + chest.Coins, Kernel.Get<MenuContext>().UserCurrency.Coins);

            // "collect all": the coins fly from the chest to their counter; the chest screen closed, the player's talents not yet
            // seen start the new talent tutorial, whose first step the talents button passes
            screen.CollectChestContent.CollectAll();
            Assert.True(screen.ChestRewardAnimationHandler.Visible);
            // The coin animation must end before the collect popup is checked as closed and before
            // the talent tutorial is awaited.
            Assert.True(EngineHost.RunUntil(() => !screen.ChestRewardAnimationHandler.Visible, 5));
            Assert.False(screen.CollectChestContent.Visible);
            Assert.True(EngineHost.RunUntil(() => tutorial.CurrentName == "NewTalent" && tutorial.IsTutorialInProgress, 5));
            Kernel.Get<MenuContext>().OpenTalents();
            // Opening talents moves the running NewTalent tutorial past its first step, to
            // CurrentStep 1.
            Assert.Equal(1, tutorial.CurrentStep);
            var id = NetworkManager.Instance.Client.User.Id;
            EngineHost.Quit();
            return id;
        }

        public static int BuyInStore(string master, string dataPath)
        {
            var store = OpenStore(master, dataPath);
            var menu = Kernel.Get<MenuContext>();
            var currency = Kernel.Get<IGameCurrency>();
            Assert.True(store.CoinTab.Visible);
            store.CoinTab.Coins.GetItem(0).Purchase();
            // Waits on the game's soft currency; the menu header is checked against the same 700
            // coins right after.
            Assert.True(EngineHost.RunUntil(() => currency.Soft.Value == 700, 5));
            Assert.Equal(50 - 5, menu.UserCurrency.Gems);
            Assert.Equal(700, menu.UserCurrency.Coins);

            store.OpenChestTab();
            store.ChestTab.Chests.GetItem(0).Purchase();
            // Waits until the client's user entity holds the bought chest, before the talent tab
            // is opened.
            Assert.True(EngineHost.RunUntil(() => NetworkManager.Instance.Client.User.DbEntity.Chests.Count == 1, 5));

            store.OpenTalentTab();
            var card = store.TalentTab.Talents.GetItem(0);
            // The first talent card must be for ability 8, the ability whose card count the test
            // checks on the server.
            Assert.Equal(8, card.Pack.ItemId);
            card.Purchase();
            Assert.True(EngineHost.RunUntil(() => NetworkManager.Instance.Client.User.DbEntity.Abilities.Single(a => a.AbilityId == 8).Cards == 1, 5));
            Assert.Equal(50 - 5 - 4 - 2, menu.UserCurrency.Gems);
            var id = NetworkManager.Instance.Client.User.Id;
            EngineHost.Quit();
            return id;
        }

        public static int GemPackRefused(string master, string dataPath)
        {
            var store = OpenStore(master, dataPath);
            var menu = Kernel.Get<MenuContext>();
            store.OpenGemTab();
            // The store offers gem packs of 25 and 120. The popup later offers the smaller one.
            Assert.Equal(new[] { 25, 120 }, Enumerable.Range(0, store.GemTab.Gems.Count).Select(i => store.GemTab.Gems.GetItem(i).Amount));
            // 9 coin packs leave 5 gems, a talent card 3: too few for the next coin pack
            store.OpenCoinTab();
            // RunUntil returns before the next pass begins, so the lambda reads bought while it
            // still holds that pass's count, giving 45, 40, … 5 gems.
            for (var bought = 1; bought <= 9; bought++)
            {
                store.CoinTab.Coins.GetItem(0).Purchase();
                Assert.True(EngineHost.RunUntil(() => menu.UserCurrency.Gems == 50 - bought * 5, 5));
            }
            store.OpenTalentTab();
            store.TalentTab.Talents.GetItem(0).Purchase();
            // One talent card at 2 gems leaves 3, fewer than a coin pack's 5, so the next coin
            // pack cannot be paid in gems.
            Assert.True(EngineHost.RunUntil(() => menu.UserCurrency.Gems == 3, 5));

            store.OpenCoinTab();
            store.CoinTab.Coins.GetItem(0).Purchase();
            var popup = menu.FrictionlessPopupContext;
            Assert.True(popup.Visible);
            // The popup opens to offer the 25-gem pack, not already in the middle of a conversion.
            Assert.False(popup.Converting);
            Assert.Equal(25, popup.CoinsContent.Price);
            // the billing answers unpaid: the popup stays, nothing is bought, and it is cancelled
            popup.Buy();
            // Runs the engine for the full timeout so that the billing answer can arrive; the
            // result is ignored, since the condition never holds.
            EngineHost.RunUntil(() => false, 1);
            Assert.True(popup.Visible);
            Assert.Equal(3, menu.UserCurrency.Gems);
            Assert.Equal(500 + 9 * 200, menu.UserCurrency.Coins);
            popup.Cancel();
            Assert.False(popup.Visible);

            store.OpenTalentTab();
            store.TalentTab.Talents.GetItem(0).Purchase();
            // Gems still work after the cancelled popup: a talent card takes the 3 gems down to 1.
            Assert.True(EngineHost.RunUntil(() => menu.UserCurrency.Gems == 1, 5));
            var id = NetworkManager.Instance.Client.User.Id;
            EngineHost.Quit();
            return id;
        }

        /// <summary>
        /// From the battle button through a match to its end and the results back to the menu, where the victory popup shows the
        /// chest the match gave (collected, it waits locked in a slot), or with no slot free a stand-in of the kind a match gives.
        /// </summary>
        public static int VictoryChest(string master, string dataPath, bool slotFree)
        {
            Starts.InMenu(master, dataPath);
            var tutorial = Starts.PassChestsTutorial();
            var state = Kernel.Get<IApplicationStateConteroller>();
            // Taps the battle button; the state controller must reach Match within 30.
            Kernel.Get<MenuContext>().Lobby.Battle();
            Assert.True(EngineHost.RunUntil(() => state.Value == ApplicationState.Match, 30));
            var results = Kernel.Get<MatchContext>().MatchResults;
            Assert.True(EngineHost.RunUntil(() => results.Visible, 10));
            // Next leaves the results. The popup is then awaited together with the Menu state,
            // since it shows only once the menu is back.
            results.Next();
            var victory = Kernel.Get<VictoryChestPopup>();
            Assert.True(EngineHost.RunUntil(() => state.Value == ApplicationState.Menu && victory.Visible, 30));
            var chests = Kernel.Get<ChestManager>();
            // HasFreeSlot must agree with the slot bonus the calling test set on the server.
            Assert.Equal(slotFree, victory.HasFreeSlot);
            Assert.True(chests.GetChestTypeById(victory.ChestType).IsVictorious);
            // The client holds the match's chest only when a slot was free.
            Assert.Equal(slotFree ? 1 : 0, chests.UserChests.Count());
            victory.Collect();
            Assert.False(victory.Visible);
            // With no slot free the list is empty and Assert.All passes without checking any
            // chest.
            Assert.All(chests.UserChests, chest => Assert.Equal(ChestLockStatusType.Locked, chests.GetChestStatus(chest)));
            // back in the menu after the first battle, the first time user's tutorial starts; the heroes button passes its first step
            Assert.True(tutorial.CurrentName == "Ftue" && tutorial.IsTutorialInProgress);
            Kernel.Get<MenuContext>().OpenHeroes();
            Assert.Equal(1, tutorial.CurrentStep);
            var id = NetworkManager.Instance.Client.User.Id;
            EngineHost.Quit();
            return id;
        }

        /// <summary>
        /// Returns the coins and gems the currencies header shows in the menu; on the first start then buys a coin pack.
        /// </summary>
        public static int[] Header(string master, string dataPath, bool firstStart)
        {
            Starts.InMenu(master, dataPath, firstStart);
            var currencies = Kernel.Get<MenuContext>().UserCurrency;
            // The values are copied before the purchase below, so the returned pair shows the
            // purse as the menu first opened.
            var header = new[] { currencies.Coins, currencies.Gems };
            if (firstStart)
            {
                currencies.OpenStore();
                Kernel.Get<MenuContext>().IapStore.CoinTab.Coins.GetItem(0).Purchase();
                // The header's coins must reach 700 before quitting, so that the purchase is kept
                // on the server for the second start.
                Assert.True(EngineHost.RunUntil(() => currencies.Coins == 700, 5));
            }
            EngineHost.Quit();
            return header;
        }

        /// <summary>
        /// Resolved on every use from MenuViewModel.Instance, so it always reaches the kernel of
        /// the game running in the current load context.
        /// </summary>
        private static IKernel Kernel
        {
            get { return MenuViewModel.Instance.Kernel; }
        }

        // the main menu's store, opened from the currencies header
        private static StoreScreen OpenStore(string master, string dataPath)
        {
            // Uses InMenu's default first start, so each caller works on a newly registered
            // account.
            Starts.InMenu(master, dataPath);
            var menu = Kernel.Get<MenuContext>();
            menu.UserCurrency.OpenStore();
            Assert.True(menu.IapStore.Visible);
            return menu.IapStore;
        }
    }
}
