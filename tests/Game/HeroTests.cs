using System;
using System.Linq;
using Ninject;
using QuaneRel.Client;
using QuaneRel.Talents;
using QuaneRel.Tests.Client;
using QuaneRel.UI.Menu.Heroes;
using QuaneRel.UI.Menu.Heroes.Advancement;
using UnityClient;
using UnityClient.Purchases.Entities;
using UnityClient.Store;
using UnityEngine;
using Xunit;

namespace QuaneRel.Tests.Game
{
    /// <summary>
    /// Heroes, their tiers and amulets, and talents, from the game's start (G5-G7).
    /// </summary>
    public class HeroTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _f;

        public HeroTests(ServerFixture f)
        {
            _f = f;
        }

        [Fact]
        public void G5_ABoughtHeroIsUnlockedAndPicked()
        {
            using (var device = new Device())
            {
                var id = (int)device.Start(typeof(HeroStarts), nameof(HeroStarts.BuyAndPickArcher), _f.Server.MasterAddress, device.DataPath);
                var user = _f.Server.GetUser(id);
                Assert.Equal(2, user.SelectedCharacter.PublicInfo.ClassId);
                Assert.Equal(500 - 300, user.Coins);
            }
        }

        [Fact]
        public void G6_AHeroAdvancesATierAndGetsAnAmuletAndTheTierMapListsTheTiersTalents()
        {
            using (var device = new Device())
            {
                var id = (int)device.Start(typeof(HeroStarts), nameof(HeroStarts.AdvanceTierAndBuyAmulet), _f.Server.MasterAddress, device.DataPath);
                var user = _f.Server.GetUser(id);
                Assert.Equal(2, user.SelectedCharacter.PublicInfo.NewTierMaxNr);
                Assert.Equal(2, user.ActiveAmuletId);
                Assert.Equal(50 - 10 - 5, user.Gold);
            }
        }

        [Fact]
        public void G7_TalentsAreEquippedSwappedAndUpgraded()
        {
            using (var device = new Device())
            {
                var id = (int)device.Start(typeof(HeroStarts), nameof(HeroStarts.EquipSwapAndUpgradeTalents), _f.Server.MasterAddress, device.DataPath,
                    (Action<int, int>)((user, ability) => _f.Server.GetUser(user).Abilities.Single(a => a.AbilityId == ability).Cards = 2));
                var abilities = _f.Server.GetUser(id).Abilities;
                var bash = abilities.Single(a => a.AbilityId == 10);
                var bulwark = abilities.Single(a => a.AbilityId == 25);
                Assert.True(bash.IsSelected && bulwark.IsSelected);
                Assert.Equal(new[] { 1, 0 }, new[] { bash.ClientSortToken, bulwark.ClientSortToken });
                Assert.Equal(2, bash.UpgradeLevel);
                Assert.Equal(500 - 20, _f.Server.GetUser(id).Coins);
            }
        }
    }

    /// <summary>
    /// The starts of HeroTests, each run in a load context of its own (Device.Start).
    /// </summary>
    public static class HeroStarts
    {
        private const int Archer = 2;

        public static int BuyAndPickArcher(string master, string dataPath)
        {
            Starts.InMenu(master, dataPath);
            var kernel = MenuViewModel.Instance.Kernel;
            var pick = kernel.Get<HeroesPickContext>();
            Assert.True(EngineHost.RunUntil(() => pick.Initialized, 5));
            var archer = kernel.Get<HeroesCreator>().Heroes[Archer];
            Assert.False(archer.Unlocked);

            // the hero tapped in the heroes grid becomes the store's
            kernel.Get<IHeroStore>().SetCurrentHero(archer);
            var unlocker = kernel.Get<HeroUnlockerContext>();
            unlocker.SelectHero(archer);
            Assert.True(unlocker.Visible);
            unlocker.Buy();
            Assert.True(EngineHost.RunUntil(() => archer.Unlocked, 5));

            pick.Configure();
            pick.MeleeItems.Items.Concat(pick.RangeItems.Items).First(i => i.ClassID == Archer).Pick();
            pick.ChoosePickedHero();
            Assert.True(EngineHost.RunUntil(() => pick.HeroIdSelected == Archer, 5));
            Assert.True(EngineHost.RunUntil(() => !pick.LoadingBar.Visible, 5));
            var client = NetworkManager.Instance.Client;
            Assert.Equal(ClientState.Authenticated, client.State);
            var user = client.User.DbEntity;
            Assert.Equal(Archer, user.SelectedCharacter.PublicInfo.ClassId);
            EngineHost.Quit();
            return user.Id;
        }

        /// <summary>
        /// The current hero of the heroes grid advanced from the popup that unlocks its next tier for gems, then given an amulet
        /// from the amulet store.
        /// </summary>
        public static int AdvanceTierAndBuyAmulet(string master, string dataPath)
        {
            Starts.InMenu(master, dataPath);
            var kernel = MenuViewModel.Instance.Kernel;
            var knight = kernel.Get<HeroesCreator>().Heroes[1];
            Assert.Equal(1, knight.CurrentUnlockTier);
            var amulets = kernel.Get<AmuletStoreContext>();
            kernel.Get<HeroesGridContext>().ChangeHero(knight);
            kernel.Get<UnlockTierForCrystalsPopup>().UnlockNextTier();
            Assert.True(EngineHost.RunUntil(() => knight.CurrentUnlockTier == 2, 5));

            var client = NetworkManager.Instance.Client;
            var might = new Amulet(client.StaticData.Amulets[2]);
            amulets.AddAmulet(new AmuletContext(might));
            amulets.SelectAmulet(might);
            amulets.Activate();
            Assert.True(EngineHost.RunUntil(() => client.User.DbEntity.ActiveAmuletId == 2, 5));
            Assert.Equal(ClientState.Authenticated, client.State);

            // the talents whose cards the tier's chests hold (of the data's five: three knight's, two archer's)
            var menu = Starts.Menu().MenuContext;
            menu.OpenTierMap();
            Assert.Equal(5, menu.Tiers.Tiers.GetItem(0).Talents.Count);
            var id = client.User.Id;
            EngineHost.Quit();
            return id;
        }

        /// <summary>
        /// On the talent screen: Bash and then Bulwark, the first two of the collection sorted by name, go into deck slots 0 and 1 (a
        /// collection talent picked, then an empty slot tapped); the two are swapped (a deck talent picked, the other tapped); Bash,
        /// given the cards for its next level, is upgraded from its info popup.
        /// </summary>
        public static int EquipSwapAndUpgradeTalents(string master, string dataPath, Action<int, int> giveCards)
        {
            Starts.InMenu(master, dataPath);
            var kernel = MenuViewModel.Instance.Kernel;
            var screen = kernel.Get<TalentScreen>();
            var deck = screen.DeckTalents;
            var user = NetworkManager.Instance.Client.User;
            giveCards(user.Id, 10);
            user.TryGetAbilityByInfo(10).Cards = 2;
            Assert.Equal(19, screen.CollectionTalents.ItemsCount);
            Assert.Equal("Bash", screen.CollectionTalents.GetItem(0).Talent.Name);
            foreach (var slot in new[] { 0, 1 })
            {
                var name = screen.CollectionTalents.GetItem(0).Talent.Name;
                screen.CollectionTalents.GetItem(0).StartEquip();
                deck.GetItem(slot).Select();
                Assert.True(EngineHost.RunUntil(() => !deck.GetItem(slot).Empty && deck.GetItem(slot).Talent.Name == name, 5));
            }
            Assert.Equal("Bulwark", deck.GetItem(1).Talent.Name);
            Assert.Equal(17, screen.CollectionTalents.ItemsCount);

            deck.GetItem(0).StartEquip();
            deck.GetItem(1).Select();
            Assert.True(EngineHost.RunUntil(() => deck.GetItem(0).Talent.Name == "Bulwark" && deck.GetItem(1).Talent.Name == "Bash", 5));

            deck.GetItem(1).ShowUpgradeInfo();
            Assert.True(screen.UpgradeTalentPopup.Visible);
            screen.UpgradeTalentPopup.Upgrade();
            Assert.True(EngineHost.RunUntil(() => user.TryGetAbilityByInfo(10).UpgradeLevel == 2, 5));
            Assert.Equal(ClientState.Authenticated, NetworkManager.Instance.Client.State);
            EngineHost.Quit();
            return user.Id;
        }
    }
}
