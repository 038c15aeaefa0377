/*
 * Runs the party lobby and the first battle through the game's menus. Each test runs one
 * LobbyStarts method in a load context of its own through Device.Start. In the two party tests, a
 * second client built by NewClient in the test's own context plays the other player. That client
 * reaches the game only as plain Action and Action<int> arguments, which Until calls on every
 * check of its condition, so both sides move forward in one loop. A failed assertion inside the
 * game is rethrown by Start, and the host test then reads the lobby through its own client.
 */
using System;
using System.Linq;
using GameServer;
using Ninject;
using QuaneRel.Client;
using QuaneRel.Lobby;
using QuaneRel.MasterServer.LobbyMatchmaking.Core.Slots;
using QuaneRel.Tests.Client;
using QuaneRel.UI.Menu.Tables;
using UnityClient.Management;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuaneRel.Tests.Game
{
    /// <summary>
    /// The party lobby and the tutorial match, from the menu, with a friend driven from the test.
    /// </summary>
    public class LobbyTests : IClassFixture<MatchServer>
    {
        /// <summary>
        /// One server shared by every test of the class; its matchmaking fills the places left with
        /// bots.
        /// </summary>
        private readonly MatchServer _f;

        public LobbyTests(MatchServer f)
        {
            _f = f;
        }

        [Fact]
        public void G11_AFriendInvitedIntoThePartyAcceptsAndTheHostsBattleTakesBothIntoOneMatch()
        {
            var friend = NewClient();
            // Each flag makes its step happen once, because friendPlays is called again on every
            // check of Until's condition.
            bool accepted = false, ready = false, confirmed = false;
            // the friend as a player goes: accepts the battle invite, is ready, and loads the match when it is found
            Action friendPlays = () =>
            {
                // Pumps the friend's client so invites, lobby changes and the match start reach
                // its services before the checks below read them.
                friend.Update();
                var lobbies = friend.MasterService.LobbyService;
                if (!accepted && lobbies.UserInvitesService.Invites.Any())
                {
                    // Accepting puts the friend into the device player's lobby, which sets
                    // CurrentLobby for the next step.
                    lobbies.UserInvitesService.AcceptInvite(lobbies.UserInvitesService.Invites.First().Guid);
                    accepted = true;
                }
                if (!ready && lobbies.CurrentLobby != null)
                {
                    // This ready is what Party waits to see in the lobby's second place before it
                    // presses Battle.
                    lobbies.ConfirmReady();
                    ready = true;
                }
                // Confirms only once the friend has joined the room and matching is done, after
                // the host's Battle has found the match.
                if (!confirmed && friend.State == ClientState.Joined && friend.GameService.CurrentGame.IsMatchingDone)
                {
                    friend.GameService.ConfirmGameStart(100);
                    confirmed = true;
                }
            };
            // Dispose removes the device's data folder once the start has returned or thrown.
            using (var device = new Device())
                device.Start(typeof(LobbyStarts), nameof(LobbyStarts.Party), _f.Server.MasterAddress, device.DataPath, friendPlays,
                    (Action<int>)(id => friend.MasterService.FriendService.SendInvite(id)), friend.User.Id, friend.User.DbEntity.Nickname);
            friend.Dispose();
        }

        [Fact]
        public void G11_ABattleInviteToAnotherPlayersPartyIsAcceptedFromItsPopupAndTheGuestGetsReady()
        {
            var host = NewClient();
            var lobbies = host.MasterService.LobbyService;
            // The host owns a lobby before the start, so the device's player joins it as a guest;
            // Await's result must be true.
            Assert.True(ServerFixture.Await(host, lobbies.CreateLobby(3)));
            using (var device = new Device())
                device.Start(typeof(LobbyStarts), nameof(LobbyStarts.Invited), _f.Server.MasterAddress, device.DataPath, (Action)host.Update,
                    (Action<int>)(id => lobbies.CurrentLobby.Invites.AddRemoveInvites(new[] { id }, new int[0])), host.User.DbEntity.Nickname);
            // Slot 1 is the guest's place; Ready there shows that the device's Ready reached the
            // host's view of the lobby.
            Assert.Equal(SlotPlayerState.Ready, lobbies.CurrentLobby.Slots.Slots[1].PlayerState);
            host.Dispose();
        }

        [Fact]
        public void G21_TheFirstBattleIsATutorialMatchAgainstABot()
        {
            // No second client here: the opponent is a bot.
            using (var device = new Device())
                device.Start(typeof(LobbyStarts), nameof(LobbyStarts.FirstBattle), _f.Server.MasterAddress, device.DataPath);
        }

        private QuaneRelClient NewClient()
        {
            // A new ServerFixture is made only to build a client for this fixture's server
            // address.
            var client = new ServerFixture().NewClient(_f.Server.MasterAddress);
            // Waits for the register call, then keeps updating until the client is authenticated,
            // so its User and services are usable once it is returned.
            ServerFixture.Await(client, client.ConnectWithRegister("DE", "tests"));
            ServerFixture.Until(client, () => client.State == ClientState.Authenticated);
            return client;
        }
    }

    /// <summary>
    /// Starts of the game for the lobby tests, each in a load context of its own (Device.Start).
    /// </summary>
    public static class LobbyStarts
    {
        public static void Party(string master, string dataPath, Action friendPlays, Action<int> friendAsksFriendship, int friendId, string friendName)
        {
            Starts.InMenu(master, dataPath);
            var kernel = MenuViewModel.Instance.Kernel;
            var menu = kernel.Get<MenuContext>();
            var client = NetworkManager.Instance.Client;
            // The friend's request goes to the device player's id; Until runs friendPlays so the
            // request arrives and the popup shows.
            friendAsksFriendship(client.User.Id);
            Assert.True(Until(() => menu.FriendRequestPopup.Visible, friendPlays));
            menu.FriendRequestPopup.Accept();

            // the lobby's second place: the battle invites list the friend, a tap invites it
            var lobby = menu.Lobby;
            // Opens the battle invite screen for the lobby's second place.
            lobby.PlayerSlot2.AddFriend();
            var invites = kernel.Get<BattleInviteScreen>();
            Assert.True(Until(() => invites.Visible && !invites.TableContext.IsEmpty, friendPlays));
            // Single fails if the friend is missing or any other entry is listed.
            var cell = (UserCellContext)invites.TableContext.Items.Items.Single();
            Assert.Equal(friendName, cell.Data.Name);
            cell.ControlButton();
            // The slot shows the friend as ready only after friendPlays has accepted the invite
            // and confirmed ready.
            Assert.True(Until(() => lobby.PlayerSlot2.Nickname == friendName && lobby.PlayerSlot2.PlayerState == (int)SlotPlayerState.Ready, friendPlays));
            Assert.Equal(1, cell.LobbyStatus);
            Assert.Equal("1/2", invites.Counter);
            Assert.Equal(2, lobby.PlayerTotalAmount);
            Assert.True(lobby.IsHost && lobby.BattleAvailable);
            invites.Back();

            var state = kernel.Get<IApplicationStateConteroller>();
            lobby.Battle();
            // Allows 30 seconds instead of the default 10 for matching and the map load;
            // friendPlays keeps running so the friend confirms the game start.
            Assert.True(Until(() => state.Value == ApplicationState.Match, friendPlays, 30));
            var players = client.GameService.CurrentGame.Players.OfType<QuaneRelRoomActor>().Select(a => a.Info.User.Id).ToArray();
            // Both id lists are sorted, so the room's order of players doesn't matter.
            Assert.Equal(new[] { client.User.Id, friendId }.OrderBy(id => id), players.OrderBy(id => id));
            EngineHost.Quit();
        }

        public static void Invited(string master, string dataPath, Action hostUpdate, Action<int> hostInvites, string hostName)
        {
            Starts.InMenu(master, dataPath);
            var menu = MenuViewModel.Instance.Kernel.Get<MenuContext>();
            var popup = menu.JoinBattleRequestPopup;
            hostInvites(NetworkManager.Instance.Client.User.Id);
            // hostUpdate pumps the host client, which sends its invite and later takes in this
            // player's ready.
            Assert.True(Until(() => popup.Visible, hostUpdate));
            Assert.Equal(hostName, popup.SenderInfo.Nickname);
            popup.AcceptInvite();
            var lobby = menu.Lobby;
            Assert.True(Until(() => !popup.Visible && lobby.IsInitialized && lobby.ReadyAvailable, hostUpdate));
            // As a guest the player can get ready but neither hosts nor starts the battle.
            Assert.False(lobby.IsHost || lobby.BattleAvailable);
            Assert.Equal(hostName, NetworkManager.Instance.Client.MasterService.LobbyService.CurrentLobby.Host.Nickname);
            lobby.Ready();
            Assert.True(Until(() => lobby.CancelAvailable, hostUpdate));
            // a moment for the host to hear of it
            Until(() => false, hostUpdate, 0.5f);
            EngineHost.Quit();
        }

        /// <summary>
        /// The first battle as the assistant starts it (its step of the menu tutorial): a tutorial match against a bot, whose
        /// steps follow the player's taps and moves.
        /// </summary>
        public static void FirstBattle(string master, string dataPath)
        {
            Starts.InMenu(master, dataPath);
            var kernel = MenuViewModel.Instance.Kernel;
            var state = kernel.Get<IApplicationStateConteroller>();
            UnityEngine.Object.FindObjectOfType<AssistantHelper>().StartFirstBattle();
            Assert.True(EngineHost.RunUntil(() => state.Value == ApplicationState.Match, 30));
            var game = NetworkManager.Instance.Client.GameService.CurrentGame;
            Assert.Equal(QuaneRel.InGame.GameMode.Tutorial, game.GameType);
            Assert.Equal(QuaneRel.Common.ActorType.Bot, game.Players.OfType<QuaneRelRoomActor>().Single(a => !a.IsLocal).ActorType);

            // the steps: a welcome with the controls hidden until a tap, then the joystick shown and pointed at until it is
            // pressed, then an arrow to walk to
            var hud = kernel.Get<MatchContext>().Hud;
            // The condition never holds, so this runs one second of frames; after it the welcome
            // step must have the controls and the tip hidden.
            EngineHost.RunUntil(() => false, 1);
            Assert.False(hud.ShowJoystik || hud.AttackButtonVisible || TutorialTip.Instance.Visible);
            // A touch present for exactly one frame acts as a tap; clearing it keeps the next
            // frames from seeing a held touch.
            EngineHost.Touches.Add(new Touch());
            EngineHost.RunFrame();
            EngineHost.Touches.Clear();
            Assert.True(EngineHost.RunUntil(() => hud.ShowJoystik && TutorialTip.Instance.Visible, 2));
            Assert.Equal(Language.Get("MATCH_JOYSTICKAREA", "localization"), TutorialTip.Instance.GetComponentInChildren<Text>().text);
            // Pressing the joystick ends that step, so the tip hides and the HUD's tip pointing to
            // the arrow appears.
            MainEntryPoint.Instance.Joystick.OnPress(true, Vector3.zero);
            Assert.False(TutorialTip.Instance.Visible);
            Assert.True(hud.TipVisible);
            Assert.Equal("Proceed to the arrow.", hud.TipText);
            EngineHost.Quit();
        }

        // runs the game's frames and the friend's part until the condition holds, for a few seconds at most
        private static bool Until(Func<bool> condition, Action friendPlays, float seconds = 10)
        {
            // friendPlays runs before each check, so the other client moves forward at the same
            // pace as the game's frames.
            return EngineHost.RunUntil(() =>
            {
                friendPlays();
                return condition();
            }, seconds);
        }
    }
}
