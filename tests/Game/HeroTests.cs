using System.Linq;
using Ninject;
using QuaneRel.Client;
using QuaneRel.Talents;
using QuaneRel.Tests.Client;
using QuaneRel.UI.Menu.Heroes;
using UnityClient;
using UnityEngine;
using Xunit;

namespace QuaneRel.Tests.Game
{
    /// <summary>
    /// Heroes and talents, from the game's start.
    /// </summary>
    public class HeroTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _f;

        public HeroTests(ServerFixture f)
        {
            _f = f;
        }

        [Fact]
        public void G5_AHeroPickedOnThePickScreenIsChosenOnTheServer()
        {
            using (var device = new Device())
            {
                var id = (int)device.Start(typeof(HeroStarts), nameof(HeroStarts.PickKnight), _f.Server.MasterAddress, device.DataPath);
                Assert.Equal(HeroStarts.Knight, _f.Server.GetUser(id).SelectedCharacter.PublicInfo.ClassId);
            }
        }

        [Fact]
        public void G6_AnArmorIsUpgradedInTheArmoryAndDeliveredAtOnceAndTheTierMapListsTheTiersTalents()
        {
            using (var device = new Device())
            {
                var idAndPurse = (int[])device.Start(typeof(HeroStarts), nameof(HeroStarts.UpgradeAndDeliverArmor), _f.Server.MasterAddress, device.DataPath);
                var user = _f.Server.GetUser(idAndPurse[0]);
                Assert.Equal(1, user.Items.Single(i => i.ItemInfoId == 2).UpgradeStage);
                Assert.Equal(new[] { idAndPurse[1] - 10, idAndPurse[2] - 1 }, new[] { user.Coins, user.Gold });
            }
        }

        [Fact]
        public void G7_TalentsAreEquippedSwappedAndUpgraded()
        {
            using (var device = new Device())
            {
                var id = (int)device.Start(typeof(HeroStarts), nameof(HeroStarts.EquipSwapAndUpgradeTalents), _f.Server.MasterAddress, device.DataPath);
                var abilities = _f.Server.GetUser(id).Abilities;
                var bash = abilities.Single(a => a.AbilityId == 10);
                var bulwark = abilities.Single(a => a.AbilityId == 25);
                Assert.True(bash.IsSelected && bulwark.IsSelected);
                Assert.Equal(new[] { 1, 0 }, new[] { bash.ClientSortToken, bulwark.ClientSortToken });
                Assert.Equal(2, bash.UpgradeLevel);
                Assert.Equal(new[] { 500 - 20, 50 - 2 * 2 }, new[] { _f.Server.GetUser(id).Coins, _f.Server.GetUser(id).Gold });
            }
        }
    }

    /// <summary>
    /// The starts of HeroTests, each run in a load context of its own (Device.Start).
    /// </summary>
    public static class HeroStarts
    {
        public const int Knight = 1;

        /// <summary>
        /// The pick screen lists every playable hero, the archer locked (the menu offers no unlock); the new player's knight is
        /// picked and chosen.
        /// </summary>
        public static int PickKnight(string master, string dataPath)
        {
            Starts.InMenu(master, dataPath);
            var kernel = MenuViewModel.Instance.Kernel;
            var pick = kernel.Get<HeroesPickContext>();
            Assert.True(EngineHost.RunUntil(() => pick.Initialized, 5));
            kernel.Get<MenuContext>().OpenHeroes();
            Assert.Contains(pick.RangeItems.Items, i => i.ClassID == 2);
            Assert.False(kernel.Get<HeroesCreator>().Heroes[2].Unlocked);

            var chosen = 0;
            pick.OnHeroChosen += id => chosen = id;
            pick.MeleeItems.Items.First(i => i.ClassID == Knight).Pick();
            pick.ChoosePickedHero();
            Assert.True(EngineHost.RunUntil(() => chosen == Knight, 5));
            Assert.True(EngineHost.RunUntil(() => !pick.LoadingBar.Visible, 5));
            var client = NetworkManager.Instance.Client;
            Assert.Equal(ClientState.Authenticated, client.State);
            EngineHost.Quit();
            return client.User.Id;
        }

        /// <summary>
        /// The armory opened from the menu's button shows the knight's armors; the mail is upgraded for coins, its delivery, under
        /// way, is made at once for gold, and the delivered upgrade fitted. Returns the user's id, coins and gold before.
        /// </summary>
        public static int[] UpgradeAndDeliverArmor(string master, string dataPath)
        {
            Starts.InMenu(master, dataPath);
            var menu = Starts.Menu().MenuContext;
            var user = NetworkManager.Instance.Client.User.DbEntity;
            var purse = new[] { user.Id, user.Coins, user.Gold };
            menu.ArmoryBtnPressed();
            var armors = menu.HeroesScreen.ArmorsGrid.Armors;
            Assert.True(EngineHost.RunUntil(() => armors.Count == 4, 5));
            var mail = armors.Items.Single(a => a.Armor.Title == "Mail");
            mail.Select();
            Assert.True(EngineHost.RunUntil(() => mail.UpgradeVisible, 5));
            mail.UpgradeForCoins();
            Assert.True(EngineHost.RunUntil(() => mail.Delivery.Visible, 5));
            mail.QuickDelivery();
            Assert.True(EngineHost.RunUntil(() => mail.FitVisible, 5));
            mail.FitArmor();
            Assert.True(EngineHost.RunUntil(() => mail.UpgradeStage == 2 && menu.HeroesScreen.ActiveArmor.Value == null, 5));
            // the tier map: the talents whose cards the tier's chests hold (of the data's five: three knight's, two archer's)
            menu.OpenTierMap();
            Assert.Equal(5, menu.Tiers.Tiers.GetItem(0).Talents.Count);
            EngineHost.Quit();
            return purse;
        }

        /// <summary>
        /// Two Bash cards, those its next level costs, bought on the store's talent tab; on the talent screen: Bash and then Bulwark,
        /// the first two of the collection sorted by name, go into deck slots 0 and 1 (a collection talent picked, then an empty slot
        /// tapped); the two are swapped (a deck talent picked, the other tapped); Bash is upgraded from its info popup.
        /// </summary>
        public static int EquipSwapAndUpgradeTalents(string master, string dataPath)
        {
            Starts.InMenu(master, dataPath);
            var tutorial = Starts.PassChestsTutorial();
            var kernel = MenuViewModel.Instance.Kernel;
            var menu = kernel.Get<MenuContext>();
            var user = NetworkManager.Instance.Client.User;
            menu.UserCurrency.OpenStore();
            menu.IapStore.OpenTalentTab();
            var cards = menu.IapStore.TalentTab.Talents.Items.Single(c => c.Pack.ItemId == 10);
            foreach (var bought in new[] { 1, 2 })
            {
                cards.Purchase();
                Assert.True(EngineHost.RunUntil(() => user.TryGetAbilityByInfo(10).Cards == bought, 5));
            }
            menu.OpenTalents();
            var screen = kernel.Get<TalentScreen>();
            var deck = screen.DeckTalents;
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

            // the hero chosen again: Bash in the deck can be upgraded, the upgrade tutorial starts; the talents button and the
            // upgrade pass its steps
            var pick = kernel.Get<HeroesPickContext>();
            menu.OpenHeroes();
            pick.MeleeItems.Items.First(i => i.ClassID == 1).Pick();
            pick.ChoosePickedHero();
            Assert.True(EngineHost.RunUntil(() => tutorial.CurrentName == "UpgradeTalent" && tutorial.IsTutorialInProgress, 5));
            menu.OpenTalents();
            deck.GetItem(1).ShowUpgradeInfo();
            Assert.True(screen.UpgradeTalentPopup.Visible);
            screen.UpgradeTalentPopup.Upgrade();
            Assert.False(tutorial.IsTutorialInProgress);
            Assert.True(EngineHost.RunUntil(() => user.TryGetAbilityByInfo(10).UpgradeLevel == 2, 5));
            Assert.Equal(ClientState.Authenticated, NetworkManager.Instance.Client.State);
            EngineHost.Quit();
            return user.Id;
        }
    }
}
