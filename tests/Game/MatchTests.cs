using System;
using System.Linq;
using GameServer;
using Match.TextCallbacks;
using Ninject;
using QuaneRel.Chests;
using QuaneRel.Client;
using QuaneRel.Client.Purchases.Adapters;
using QuaneRel.InGame.Lootable;
using QuaneRel.Talents;
using QuaneRel.Tests.Client;
using QuaneRel.UI.Menu.Heroes;
using UnityClient.GameMatch;
using UnityClient.Management;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuaneRel.Tests.Game
{
    /// <summary>
    /// A server of the match tests' own: its matchmaking fills the places left with bots at once.
    /// </summary>
    public sealed class MatchServer : IDisposable
    {
        public readonly Server Server = ServerFixture.StartServer();

        public MatchServer()
        {
            Server.StaticData.MatchingTimeout2 = 0;
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    /// <summary>
    /// From the menu into a match and back, as the player goes.
    /// </summary>
    public class MatchTests : IClassFixture<MatchServer>
    {
        private readonly MatchServer _f;

        public MatchTests(MatchServer f)
        {
            _f = f;
        }

        [Fact]
        public void G11_BattleMatchesWithBotsLoadsTheMapAndStartsTheMatch()
        {
            _f.Server.StaticData.Maps["Arena"].MatchTimeMax = 60000;
            using (var device = new Device())
                device.Start(typeof(MatchStarts), nameof(MatchStarts.IntoMatch), _f.Server.MasterAddress, device.DataPath);
        }

        [Fact]
        public void G14_TheMatchEndsItsRewardsReachTheMenuAndTheServer()
        {
            _f.Server.StaticData.Maps["Arena"].MatchTimeMax = 3000;
            using (var device = new Device())
            {
                var user = (int[])device.Start(typeof(MatchStarts), nameof(MatchStarts.ToResults), _f.Server.MasterAddress, device.DataPath);
                Assert.True(user[2] > user[1]);
                Assert.Equal(user[2], _f.Server.GetUser(user[0]).Coins);
            }
        }

        [Fact]
        public void G12_TheKilledBotsDropWalkedOntoIsTakenForItsReward()
        {
            _f.Server.StaticData.Maps["Arena"].MatchTimeMax = 60000;
            using (var device = new Device())
            {
                var user = (int[])device.Start(typeof(MatchStarts), nameof(MatchStarts.LootTheBot), _f.Server.MasterAddress, device.DataPath);
                Assert.Equal(user[1], _f.Server.GetUser(user[0]).Gold);
            }
        }

        [Fact]
        public void G12_AnArchersShotLowersTheBotsHealth()
        {
            _f.Server.StaticData.Maps["Arena"].MatchTimeMax = 60000;
            using (var device = new Device())
            {
                // the account the game's first start made buys the archer on another device, logged in with the token kept on this one
                var token = (string)device.Start(typeof(MatchStarts), nameof(MatchStarts.SavedToken), _f.Server.MasterAddress, device.DataPath);
                var other = new ServerFixture().NewClient(_f.Server.MasterAddress);
                Assert.True(ServerFixture.Await(other, other.ConnectWithAuthenticate(Convert.FromBase64String(token))));
                ServerFixture.Until(other, () => other.State == ClientState.Authenticated);
                var bought = other.MasterService.Purchase(new CharacterAdapter(other.StaticData.Classes[2]));
                ServerFixture.Until(other, () => bought.Result != null);
                Assert.True(bought.Result);
                other.Dispose();
                device.Start(typeof(MatchStarts), nameof(MatchStarts.ShootTheBot), _f.Server.MasterAddress, device.DataPath);
            }
        }

        [Fact]
        public void G12_BashFromTheHudStrikesTheBotAndCoolsDown()
        {
            _f.Server.StaticData.Maps["Arena"].MatchTimeMax = 60000;
            using (var device = new Device())
                device.Start(typeof(MatchStarts), nameof(MatchStarts.BashTheBot), _f.Server.MasterAddress, device.DataPath);
        }

        [Fact]
        public void G12_KilledThePlayerSeesItsDeathAndRevivesByTheTimer()
        {
            _f.Server.StaticData.Maps["Arena"].MatchTimeMax = 60000;
            using (var device = new Device())
                device.Start(typeof(MatchStarts), nameof(MatchStarts.DieAndWait), _f.Server.MasterAddress, device.DataPath, (Action<int>)_f.Server.BotKills);
        }

        [Fact]
        public void G14_PauseAndLeaveReturnsToTheMenuOnMaster()
        {
            _f.Server.StaticData.Maps["Arena"].MatchTimeMax = 60000;
            using (var device = new Device())
                device.Start(typeof(MatchStarts), nameof(MatchStarts.PauseAndLeave), _f.Server.MasterAddress, device.DataPath);
        }
    }

    /// <summary>
    /// Starts of the game for the match tests, each in a load context of its own (Device.Start).
    /// </summary>
    public static class MatchStarts
    {
        public static void IntoMatch(string master, string dataPath)
        {
            Battle(master, dataPath);
            // the HUD's match clock counts the match's minute down
            var clock = MenuViewModel.Instance.Kernel.Get<MatchContext>().Hud.MatchTimer;
            Assert.True(EngineHost.RunUntil(() => clock.Timer != null && string.CompareOrdinal(clock.Timer, "01:00") < 0, 3));
            EngineHost.Quit();
        }

        /// <summary>
        /// Plays a match to its end, through its results back to the menu; returns the user's id and its coins before and after.
        /// </summary>
        public static int[] ToResults(string master, string dataPath)
        {
            var client = Battle(master, dataPath);
            var coins = client.User.DbEntity.Coins;
            var kernel = MenuViewModel.Instance.Kernel;
            var results = kernel.Get<MatchContext>().MatchResults;
            Assert.True(EngineHost.RunUntil(() => results.Visible, 10));
            results.Next();
            var state = kernel.Get<IApplicationStateConteroller>();
            var victory = kernel.Get<VictoryChestPopup>();
            Assert.True(EngineHost.RunUntil(() => state.Value == ApplicationState.Menu && victory.Visible, 30));
            Assert.Equal("main", EngineHost.ActiveScene);
            Assert.Equal(client.User.DbEntity.Coins - coins, victory.CoinsReward);
            EngineHost.Quit();
            return new[] { client.User.Id, coins, client.User.DbEntity.Coins };
        }

        // the bot struck dead leaves a drop where it stood; the player walks onto it: gone from the map, the HUD shows what it gave,
        // the balance's gold or XP; returns the user's id and its gold
        public static int[] LootTheBot(string master, string dataPath)
        {
            var client = Battle(master, dataPath);
            KillTheBot(client);
            var pool = BattleContainer.Instance.LootPool;
            Assert.True(EngineHost.RunUntil(() => pool.InUse.Count == 1, 5));
            var drop = pool.InUse[0];
            Assert.Equal(LootableObjectType.Drop, drop.Type);
            Assert.Equal(2f, drop.Position.z);
            var user = client.User.DbEntity;
            var gold = user.Gold;
            var xp = user.TournamentXP;
            var label = CallbackTransformContainer.Instance.LootPickupCallbackText.GetComponentInChildren<Text>();
            var thumb = MainEntryPoint.Instance.Joystick;
            thumb.OnPress(true, thumb.transform.parent.position + Vector3.up * thumb.radius);
            Assert.True(EngineHost.RunUntil(() => !string.IsNullOrEmpty(label.text), 10));
            thumb.OnPress(false, thumb.transform.parent.position);
            Assert.Empty(pool.InUse);
            Assert.False(drop.Visible);
            Assert.True(user.Gold == gold + 2 && user.TournamentXP == xp || user.Gold == gold && user.TournamentXP == xp + 5);
            Assert.Equal("+" + (user.Gold - gold + user.TournamentXP - xp), label.text);
            EngineHost.Quit();
            return new[] { client.User.Id, user.Gold };
        }

        // a first start to the menu; returns the token the device keeps
        public static string SavedToken(string master, string dataPath)
        {
            Starts.InMenu(master, dataPath);
            var token = PlayerPrefs.GetString("authToken");
            EngineHost.Quit();
            return token;
        }

        // the next start: the archer the account owns, picked on the heroes screen, shoots the bot until a shot lands
        public static void ShootTheBot(string master, string dataPath)
        {
            Starts.InMenu(master, dataPath, false);
            var kernel = MenuViewModel.Instance.Kernel;
            var pick = kernel.Get<HeroesPickContext>();
            Assert.True(EngineHost.RunUntil(() => pick.Initialized, 5));
            Assert.True(kernel.Get<HeroesCreator>().Heroes[2].Unlocked);
            kernel.Get<MenuContext>().OpenHeroes();
            pick.RangeItems.Items.First(i => i.ClassID == 2).Pick();
            pick.ChoosePickedHero();
            Assert.True(EngineHost.RunUntil(() => pick.HeroIdSelected == 2 && !pick.LoadingBar.Visible, 5));
            var client = IntoBattle();
            var hud = kernel.Get<MatchContext>().Hud;
            var bot = client.GameService.CurrentGame.Players.OfType<QuaneRelRoomActor>().Single(a => a.ActorType == QuaneRel.Common.ActorType.Bot);
            var aim = kernel.Get<MatchManager>().LocalMediator.AimManager;
            Assert.True(EngineHost.RunUntil(() => aim.CurrentTargets.Count == 1, 10));
            var hp = bot.HitPoints;
            Assert.True(EngineHost.RunUntil(() => { hud.Attack(); return bot.HitPoints < hp; }, 5));
            EngineHost.Quit();
        }

        // Bash, equipped in the menu, from its HUD button at the bot in reach: the server's strike lowers its health, the button cools down
        public static void BashTheBot(string master, string dataPath)
        {
            Starts.InMenu(master, dataPath);
            var screen = MenuViewModel.Instance.Kernel.Get<TalentScreen>();
            Assert.Equal("Bash", screen.CollectionTalents.GetItem(0).Talent.Name);
            screen.CollectionTalents.GetItem(0).StartEquip();
            screen.DeckTalents.GetItem(0).Select();
            Assert.True(EngineHost.RunUntil(() => NetworkManager.Instance.Client.User.TryGetAbilityByInfo(10).IsSelected, 5));
            var client = IntoBattle();
            var bot = client.GameService.CurrentGame.Players.OfType<QuaneRelRoomActor>().Single(a => a.ActorType == QuaneRel.Common.ActorType.Bot);
            var aim = MenuViewModel.Instance.Kernel.Get<MatchManager>().LocalMediator.AimManager;
            Assert.True(EngineHost.RunUntil(() => aim.CurrentTargets.Count == 1, 10));
            var bash = MenuViewModel.Instance.Kernel.Get<MatchContext>().Hud.AbilityManager.ActiveTalents.GetItem(0);
            Assert.Equal(10, bash.AbilityId);
            var hp = bot.HitPoints;
            bash.ClickOnAbility();
            Assert.True(EngineHost.RunUntil(() => bot.HitPoints < hp && bash.IsInCooldown, 5));
            Assert.False(bash.ReadyForUse);
            Assert.True(EngineHost.RunUntil(() => bash.ReadyForUse, 5));
            EngineHost.Quit();
        }

        // the bot strikes the player dead: the death screen names the killer; after the revive time the player is back, healthy
        public static void DieAndWait(string master, string dataPath, Action<int> botKills)
        {
            var client = Battle(master, dataPath);
            var match = MenuViewModel.Instance.Kernel.Get<MatchContext>();
            var me = (QuaneRelRoomLocalActor)client.GameService.CurrentGame.LocalPlayer;
            var bot = client.GameService.CurrentGame.Players.OfType<QuaneRelRoomActor>().Single(a => a.ActorType == QuaneRel.Common.ActorType.Bot);
            botKills(client.User.Id);
            Assert.True(EngineHost.RunUntil(() => match.YouDied.Visible && me.IsDestroyed, 5));
            Assert.False(match.Hud.Visible);
            Assert.Equal(bot.Name, match.YouDied.Killer);
            Assert.Equal(1, match.YouDied.Deaths);
            Assert.True(EngineHost.RunUntil(() => !match.YouDied.Visible && !me.IsDestroyed, 10));
            Assert.True(match.Hud.Visible);
            Assert.Equal(me.MaxHP, me.HitPoints);
            EngineHost.Quit();
        }

        // the pause menu's leave, then in the next battle the app paused a while: each out of the game, back in the menu on the
        // master, still authenticated
        public static void PauseAndLeave(string master, string dataPath)
        {
            var client = Battle(master, dataPath);
            var kernel = MenuViewModel.Instance.Kernel;
            var hud = kernel.Get<MatchContext>().Hud;
            hud.Pause();
            Assert.True(hud.PauseHandler.Visible);
            hud.PauseHandler.Quit();
            var state = kernel.Get<IApplicationStateConteroller>();
            foreach (var appPause in new[] { false, true })
            {
                if (appPause)
                {
                    kernel.Get<MenuContext>().Lobby.Battle();
                    Assert.True(EngineHost.RunUntil(() => state.Value == ApplicationState.Match, 30));
                    EngineHost.Pause(true);
                    System.Threading.Thread.Sleep(300);
                    EngineHost.Pause(false);
                }
                Assert.True(EngineHost.RunUntil(() => state.Value == ApplicationState.Menu && client.State == ClientState.Authenticated, 30));
                Assert.Equal("main", EngineHost.ActiveScene);
                Assert.False(client.GameService.IsGameStarted);
            }
            EngineHost.Quit();
        }

        // the knight strikes the bot the server placed before it until it dies; each strike lowers its health as the server reports it
        private static QuaneRelRoomActor KillTheBot(QuaneRelClient client)
        {
            var hud = MenuViewModel.Instance.Kernel.Get<MatchContext>().Hud;
            var bot = client.GameService.CurrentGame.Players.OfType<QuaneRelRoomActor>().Single(a => a.ActorType == QuaneRel.Common.ActorType.Bot);
            var aim = MenuViewModel.Instance.Kernel.Get<MatchManager>().LocalMediator.AimManager;
            Assert.True(EngineHost.RunUntil(() => aim.CurrentTargets.Count == 1, 10));
            // tapped as a player does, every frame, until the strike lands; a strike still "attacking" lets none land
            for (var strikes = 0; !bot.IsDestroyed; strikes++)
            {
                Assert.True(strikes < 30);
                var hp = bot.HitPoints;
                Assert.True(EngineHost.RunUntil(() => { hud.Attack(); return bot.HitPoints < hp || bot.IsDestroyed; }, 5));
            }
            return bot;
        }

        // from the menu's battle button to the started match
        private static QuaneRelClient Battle(string master, string dataPath)
        {
            Starts.InMenu(master, dataPath);
            return IntoBattle();
        }

        private static QuaneRelClient IntoBattle()
        {
            var kernel = MenuViewModel.Instance.Kernel;
            var state = kernel.Get<IApplicationStateConteroller>();
            kernel.Get<MenuContext>().Lobby.Battle();
            Assert.True(EngineHost.RunUntil(() => state.Value == ApplicationState.Match, 30));
            var client = NetworkManager.Instance.Client;
            Assert.True(client.GameService.IsGameStarted);
            Assert.Equal(2, client.GameService.CurrentGame.PlayerCount);
            Assert.NotNull(BattleContainer.Instance);
            Assert.True(kernel.Get<MatchContext>().Hud.Visible);
            return client;
        }
    }
}
