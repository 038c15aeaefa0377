/*
 * Runs the game client through its social screens, with a second registered client kept in the
 * test and reached from inside the game only through delegates. Each fact registers other players
 * through the fixture and may first set up their guild by awaiting server calls. It then hands one
 * SocialStarts method, by type and name, to Device.Start; that method brings the menu up, steps
 * through the menu's contexts, quits the engine and returns the game user's id. The fact then
 * reads that user back from the server and checks its guild or friend records. Inside the starts,
 * Until pumps the other client's Update on every frame, so both sides handle their messages while
 * the game waits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ninject;
using QuaneRel.Client;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Tests.Client;
using QuaneRel.UI.Menu.Tables;
using UnityClient.UI;
using UnityEngine;
using Xunit;

namespace QuaneRel.Tests.Game
{
    /// <summary>
    /// The game's social jobs from its start: guilds, friends, the top's search and leagues, and chat, with a second player driven
    /// from the test.
    /// </summary>
    public class SocialTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// the fixture shared by the class's facts; clan names below are built from a freshly
        /// registered user's id, so facts using the same fixture do not create clans of the same
        /// name.
        /// </summary>
        private readonly ServerFixture _f;

        public SocialTests(ServerFixture f)
        {
            _f = f;
        }

        [Fact]
        public void G15_AClanFoundedInTheProfileIsJoinedByAnotherAndGetsASignature()
        {
            var other = _f.Registered();
            var clan = "Clan" + other.User.Id;
            using (var device = new Device())
            {
                // the start returns the game user's id as an object, hence the cast; the join
                // delegate is called from inside the game only once its clan exists, so the other
                // player's request lands in a clan with approval.
                var id = (int)device.Start(typeof(SocialStarts), nameof(SocialStarts.Clan), _f.Server.MasterAddress, device.DataPath, clan, (Action)other.Update,
                    (Action)(() => other.MasterService.GuildService.Join(clan)));
                var user = _f.Server.GetUser(id);
                Assert.NotNull(user.GuildId);
                Assert.Equal(user.GuildId, other.User.DbEntity.GuildId);
                // founding costs exactly the creation price, e.g. a new user's 500 gold and a
                // price of 200 would leave 300.
                Assert.Equal(_f.Server.NewUser.Gold - _f.Server.StaticData.GuildCreationGoldPrice, user.Gold);
                // the signature was sent padded as " we ride " and is expected back trimmed.
                Assert.Equal("we ride", other.MasterService.GuildService.Guild.Signature);
            }
        }

        [Fact]
        public void G15_AClanFoundByTheSearchIsJoinedFromItsRowAndLeftAgain()
        {
            var other = _f.Registered();
            var clan = "Open" + other.User.Id;
            // the other player founds an open clan, so the row's button in the search joins it
            // without a request.
            Assert.True(ServerFixture.Await(other, other.MasterService.GuildService.Admin.CreateOrAlter("flag", "DE", "image", Guild.JoinStatus.Anyone, clan)).Success);
            // an invitation of the clan's, and a rival clan
            Assert.True(ServerFixture.Await(other, other.MasterService.GuildService.Admin.InviteOrAcceptJoin(_f.Registered().User.Id)).Success);
            var rival = _f.Registered();
            Assert.True(ServerFixture.Await(rival, rival.MasterService.GuildService.Admin.CreateOrAlter("flag", "DE", "image", Guild.JoinStatus.Anyone, "Rival" + rival.User.Id)).Success);
            using (var device = new Device())
            {
                // the rival's nickname and clan name let the start open the rival's profile and
                // check the clan shown there.
                var id = (int)device.Start(typeof(SocialStarts), nameof(SocialStarts.SearchJoinAndLeave), _f.Server.MasterAddress, device.DataPath, clan,
                    rival.User.DbEntity.Nickname, "Rival" + rival.User.Id);
                Assert.Null(_f.Server.GetUser(id).GuildId);
                var info = ServerFixture.Await(other, other.MasterService.GuildService.RetrieveGuildInfo(other.User.DbEntity.GuildId.Value));
                // the founder and the device player each count as a join and the player's leave
                // once: 2 joins − 1 leave = 1 member, and 1 leave.
                Assert.Equal(new[] { 1, 1 }, new[] { info.UserJoinCounter - info.UserLeaveCounter, info.UserLeaveCounter });
            }
        }

        [Fact]
        public void G16_AFriendRequestIsAcceptedAndAnotherBlocked()
        {
            // both players' updates are pumped together, because the game waits on an invite from
            // one and then from the other.
            QuaneRelClient friend = _f.Registered(), pest = _f.Registered();
            using (var device = new Device())
            {
                var id = (int)device.Start(typeof(SocialStarts), nameof(SocialStarts.Friends), _f.Server.MasterAddress, device.DataPath,
                    (Action)(() => { friend.Update(); pest.Update(); }),
                    (Action<int>)(userId => friend.MasterService.FriendService.SendInvite(userId)),
                    (Action<int>)(userId => pest.MasterService.FriendService.SendInvite(userId)),
                    friend.User.DbEntity.Nickname, pest.User.DbEntity.Nickname);
                var friends = _f.Server.GetUser(id).Friends;
                // the accepted request is stored as a friend entry, and the blocked one only as an
                // outgoing ban, with no entry of any other type.
                Assert.Contains(friends, f => f.LinkedUserId == friend.User.Id && f.Type == UserFriendEntryType.Friend);
                Assert.Contains(friends, f => f.LinkedUserId == pest.User.Id && f.Type == UserFriendEntryType.OutgoingBan);
                Assert.DoesNotContain(friends, f => f.LinkedUserId == pest.User.Id && f.Type != UserFriendEntryType.OutgoingBan);
            }
        }

        [Fact]
        public void G19_TheTopsWorldTabFindsAPlayerOfAnotherCountryWhoseProfilesLeagueButtonOpensTheLeague()
        {
            var other = _f.Registered();
            // the other player's nickname is reserved again with "ZZ" as the second argument, and
            // a result of 0 is expected; the start then has to find this player on the world tab.
            Assert.Equal(0, ServerFixture.Await(other, other.MasterService.ReserveChangeNickname(other.User.DbEntity.Nickname, "ZZ")));
            // this start returns nothing; its checks are the assertions it runs inside the game.
            using (var device = new Device())
                device.Start(typeof(SocialStarts), nameof(SocialStarts.TopSearchAndLeague), _f.Server.MasterAddress, device.DataPath, other.User.DbEntity.Nickname);
        }

        [Fact]
        public void G17_GlobalChatBothWaysAndAClanInviteInTheChatOpensTheClanChat()
        {
            var other = _f.Registered();
            var heard = new List<string>();
            // messages are recorded as "Type:Message", the form the start's otherHeard checks,
            // e.g. "Global:hello you".
            other.Chat.OnChatMessageReceived += e => heard.Add(e.Type + ":" + e.Message);
            var clan = "Chat" + other.User.Id;
            // this clan admits by invitation only, so the player can enter it only by accepting
            // the invite sent from the chat.
            Assert.True(ServerFixture.Await(other, other.MasterService.GuildService.Admin.CreateOrAlter("flag", "DE", "image", Guild.JoinStatus.WithInvite, clan)).Success);
            using (var device = new Device())
            {
                var id = (int)device.Start(typeof(SocialStarts), nameof(SocialStarts.Chat), _f.Server.MasterAddress, device.DataPath, clan, (Action)other.Update,
                    (Action<string>)(m => other.Chat.SendChatMessage(m, ChatMessageType.Global)),
                    (Action<int>)(userId => other.MasterService.GuildService.Admin.InviteOrAcceptJoin(userId)),
                    (Action<string>)(m => other.Chat.SendChatMessage(m, ChatMessageType.GuildOrFriends)),
                    (Func<string, bool>)heard.Contains);
                // accepting the invite in the chat must leave the device player in the other's
                // clan.
                Assert.Equal(other.User.DbEntity.GuildId, _f.Server.GetUser(id).GuildId);
            }
        }
    }

    /// <summary>
    /// The starts of the social tests, each run in a load context of its own; the other player is the test's, reached through
    /// delegates (its update is run with the game's frames).
    /// </summary>
    public static class SocialStarts
    {
        public static int Clan(string master, string dataPath, string clan, Action otherUpdate, Action otherJoins)
        {
            // brings the game to the main menu, authenticated; everything below runs in that game
            // until EngineHost.Quit.
            Starts.InMenu(master, dataPath);
            var kernel = MenuViewModel.Instance.Kernel;
            var menu = kernel.Get<MenuContext>();
            var guilds = NetworkManager.Instance.Client.MasterService.GuildService;
            var profile = menu.StatPanel;

            menu.OpenProfile();
            profile.ClanTabClick();
            var editor = profile.EditOrden;
            // the editor opens from the profile's clan tab; a player without a clan is expected to
            // get a new clan's editor that can be edited.
            Assert.True(EngineHost.RunUntil(() => editor.Visible, 2));
            Assert.True(editor.NewOrden && editor.EditAllowed);
            // the badge button opens the badges window; choosing the custom badge goes back
            editor.ChooseBadge();
            var badges = menu.BadgeScreen.SelectBadge;
            Assert.True(EngineHost.RunUntil(() => badges.Visible, 2));
            // choosing the custom badge returns to the profile window, and its data is checked on
            // the founded clan below.
            badges.ChooseBadge(badges.CustomBadge, true);
            Assert.Equal(WindowType.StatPanel, kernel.Get<IWindowsHandler>().Current.Type);
            // a short padded name is expected to be refused with a name error.
            editor.Name = " ab ";
            editor.Confirm();
            Assert.False(string.IsNullOrEmpty(editor.NameError));
            // the padding around the clan name is expected to be trimmed, since the panel's title
            // is compared with the bare name.
            editor.Name = "  " + clan + " ";
            // joins need approval, which is why the other player's join arrives as a request card
            // in the chat.
            editor.OnWithApproval();
            editor.Confirm();
            var panel = profile.OrdenLeaderboards;
            // founding takes a round trip to the server, so this waits up to ten seconds for the
            // clan and its admin panel.
            Assert.True(EngineHost.RunUntil(() => guilds.InGuild && panel.Visible && panel.IsAdmin, 10));
            Assert.Equal(clan, panel.Title);
            Assert.False(string.IsNullOrEmpty(guilds.Guild.BadgeCustomData));

            // the other's join is a request, approved from its card in the chat
            otherJoins();
            Assert.True(Until(() => menu.Chat.OrdenAdminRequests.Count == 1, otherUpdate));
            // the right button on the request card approves it, giving two members and no request
            // left.
            menu.Chat.OrdenAdminRequests.GetItem(0).RightBtnClick();
            Assert.True(Until(() => guilds.Guild.Members.Length == 2 && menu.Chat.OrdenAdminRequests.Count == 0, otherUpdate));
            panel.Signature = " we ride ";
            panel.ChangeSignature();
            Assert.True(Until(() => guilds.Guild.Signature == "we ride", otherUpdate));
            // a second for the other player to hear of it
            Until(() => false, otherUpdate, 1);

            // the id is read before quitting, while the client is still live.
            var id = NetworkManager.Instance.Client.User.Id;
            EngineHost.Quit();
            return id;
        }

        // the menu's search window on its clan tab: the clan found, its row's button joins it, and once it is the player's own
        // clan the same button leaves it after the confirmation; meanwhile a rival's profile shows the rival's clan, without
        // the invitations of the player's
        public static int SearchJoinAndLeave(string master, string dataPath, string clan, string rival, string rivalClan)
        {
            Starts.InMenu(master, dataPath);
            var kernel = MenuViewModel.Instance.Kernel;
            var guilds = NetworkManager.Instance.Client.MasterService.GuildService;
            // the search context is taken before the window opens; its visibility is then waited
            // on.
            var search = Starts.Menu().MenuContext.Search;
            Starts.Menu().MenuContext.OpenSearch();
            Assert.True(EngineHost.RunUntil(() => search.Visible, 5));
            search.SwitchClan();
            search.SearchPattern = clan;
            search.Search();
            // the pattern is unique to this fact, so exactly one row is expected.
            Assert.True(EngineHost.RunUntil(() => search.TableContext.Items.Count == 1, 5));
            var row = (ClanCellContext)search.TableContext.Items.Items[0];
            Assert.Equal(clan, row.Name);
            Assert.True(EngineHost.RunUntil(() => row.ControlActive, 5));
            // only the founder is in the clan at this point.
            Assert.StartsWith("1/", row.MembersCount);
            row.ShowPopup();
            var info = kernel.Get<TableCellPopup>();
            Assert.True(info.Visible && info.Cell == row);
            info.ClosePopup();

            row.ControlButton();
            var dialog = kernel.Get<DialogPopup>();
            // once joined, the same row is marked as the player's own and a dialog opens, with the
            // member count at two.
            Assert.True(EngineHost.RunUntil(() => guilds.InGuild && row.IsLocal && dialog.Visible, 5));
            Assert.Equal(clan, guilds.Guild.Name);
            Assert.StartsWith("2/", row.MembersCount);
            dialog.FirstOptionClick();
            // the invitation the test sent from the clan reaches the player as a clan member
            // through the admin's invite list.
            Assert.True(EngineHost.RunUntil(() => guilds.Admin.Invites.Any(), 5));
            search.SwitchUser();
            var stat = Starts.Menu().MenuContext.StatPanel;
            Tap(search.TableContext, rival, () => { search.SearchPattern = rival; search.Search(); });
            Assert.True(EngineHost.RunUntil(() => stat.UserProfileContext.Visible && stat.UserProfileContext.Name == rival, 5));
            stat.UserProfileContext.ShowUserClan();
            // waits for the rival's clan panel to fill; its single row is the rival alone, with
            // none of the player's clan's invitations.
            Assert.True(EngineHost.RunUntil(() => stat.OrdenLeaderboards.Title == rivalClan && stat.OrdenLeaderboards.Items.Count > 0, 5));
            Assert.Equal(1, stat.OrdenLeaderboards.Items.Count);
            // the row kept from the clan search now leaves the clan, after the dialog is
            // confirmed.
            row.ControlButton();
            Assert.True(EngineHost.RunUntil(() => dialog.Visible, 5));
            dialog.FirstOptionClick();
            Assert.True(EngineHost.RunUntil(() => !guilds.InGuild && !row.IsLocal, 5));

            var id = NetworkManager.Instance.Client.User.Id;
            EngineHost.Quit();
            return id;
        }

        public static int Friends(string master, string dataPath, Action othersUpdate, Action<int> friendInvites, Action<int> pestInvites,
            string friendName, string pestName)
        {
            Starts.InMenu(master, dataPath);
            var menu = MenuViewModel.Instance.Kernel.Get<MenuContext>();
            // incoming requests show in this popup, which must name each sender in turn.
            var popup = menu.FriendRequestPopup;
            var friends = NetworkManager.Instance.Client.MasterService.FriendService;
            // the id is read first because the other players' invite delegates need it.
            var id = NetworkManager.Instance.Client.User.Id;

            // the friend found by the search window: its row opens its profile, whose friend button follows the friend's invite
            menu.OpenSearch();
            var profile = menu.StatPanel.UserProfileContext;
            Tap(menu.Search.TableContext, friendName, () => { menu.Search.SearchPattern = friendName; menu.Search.Search(); });
            Assert.True(EngineHost.RunUntil(() => profile.Visible && profile.Name == friendName, 5));
            Assert.Equal(WindowType.StatPanel, MenuViewModel.Instance.Kernel.Get<IWindowsHandler>().Current.Type);
            // the button's text changes once the friend's invite arrives, from adding to
            // accepting.
            Assert.Equal("Add to friends", profile.FriendBtnText);

            friendInvites(id);
            Assert.True(Until(() => popup.Visible && popup.UserName == friendName, othersUpdate));
            Assert.Equal("Accept request", profile.FriendBtnText);
            popup.Accept();
            Assert.True(Until(() => !popup.Visible && friends.Friends.Any(f => f.User.Nickname == friendName), othersUpdate));

            pestInvites(id);
            Assert.True(Until(() => popup.Visible && popup.UserName == pestName, othersUpdate));
            // blocking is expected to end in a ban of the pest, with no incoming invite left
            // pending.
            popup.Block();
            Assert.True(Until(() => !popup.Visible && friends.BannedUsers.Any(u => u.Nickname == pestName), othersUpdate));
            Assert.Empty(friends.IncomingInvites);

            EngineHost.Quit();
            return id;
        }

        public static int Chat(string master, string dataPath, string clan, Action otherUpdate, Action<string> otherSays, Action<int> otherInvites,
            Action<string> otherSaysInClan, Func<string, bool> otherHeard)
        {
            Starts.InMenu(master, dataPath);
            var kernel = MenuViewModel.Instance.Kernel;
            var menu = kernel.Get<MenuContext>();
            var chat = menu.Chat;
            var guilds = NetworkManager.Instance.Client.MasterService.GuildService;

            // the chat opens after a Facebook sign-in, and there is none: the window stays shut, the chat runs on
            menu.OpenChat();
            // half a second of frames, so that a window the chat would have opened has had time to
            // show.
            EngineHost.RunUntil(() => false, 0.5f);
            Assert.NotEqual(WindowType.Social, kernel.Get<IWindowsHandler>().Current.Type);
            // the terms are accepted here, before any message is sent or shown.
            chat.AcceptTerms();

            otherSays("hello all");
            Assert.True(Until(() => chat.GlobalMessages.Items.Any(m => m.ChatMessage == "hello all"), otherUpdate));
            chat.Message = "hello you";
            chat.SendMessage();
            // the other client recorded what it heard as "Type:Message", so a global message from
            // the player reads "Global:hello you".
            Assert.True(Until(() => otherHeard("Global:hello you"), otherUpdate));

            otherInvites(NetworkManager.Instance.Client.User.Id);
            Assert.True(Until(() => chat.OrdenInvites.Count == 1, otherUpdate));
            var profile = menu.StatPanel;
            // the clan invite is the chat's only item of this kind, shown as an invite card.
            var invite = (OrdenInviteContext)chat.OrdenInvites.Items[0];
            // the card's info button opens the clan's panel in the profile window without
            // accepting the invite.
            invite.InfoClick();
            Assert.True(Until(() => profile.OrdenLeaderboards.Visible && profile.OrdenLeaderboards.Title == clan, otherUpdate));
            Assert.Equal(WindowType.StatPanel, kernel.Get<IWindowsHandler>().Current.Type);
            // the card's right button accepts the invite, after which the player is in the clan.
            invite.RightBtnClick();
            Assert.True(Until(() => guilds.InGuild, otherUpdate));
            Assert.True(Until(() => profile.OrdenLeaderboards.Visible, otherUpdate));
            chat.ShowOrdenChat();
            // the clan chat must show both its input and its scroll.
            Assert.True(chat.InputVisible && chat.OrdenScrollVisible);
            chat.Message = "hi clan";
            chat.SendMessage();
            Assert.True(Until(() => otherHeard("GuildOrFriends:hi clan"), otherUpdate));
            otherSaysInClan("welcome");
            Assert.True(Until(() => chat.OrdenMessages.Items.Any(m => m.ChatMessage == "welcome"), otherUpdate));
            // a clan message goes only to the clan's list, never into the global one.
            Assert.DoesNotContain(chat.GlobalMessages.Items, m => m.ChatMessage == "welcome");

            var id = NetworkManager.Instance.Client.User.Id;
            EngineHost.Quit();
            return id;
        }

        // the top's world tab finds the other player, of another country; its row opens the profile, whose league button opens
        // the league filled from the tournament's top
        public static void TopSearchAndLeague(string master, string dataPath, string name)
        {
            Starts.InMenu(master, dataPath);
            var menu = Starts.Menu().MenuContext;
            var top = menu.TopScreen;
            menu.OpenTop100();
            // the table must have loaded its first rows before a search is typed.
            Assert.True(EngineHost.RunUntil(() => !top.UserTable.IsEmpty, 5));
            Tap(top.UserTable, name, () => { top.InputPattern = name; top.Search(); });
            var profile = menu.StatPanel.UserProfileContext;
            Assert.True(EngineHost.RunUntil(() => profile.Visible && profile.Name == name, 5));

            profile.ShowUserLeague();
            // the league window opens at once, while its rows arrive later.
            Assert.Equal(WindowType.League, MenuViewModel.Instance.Kernel.Get<IWindowsHandler>().Current.Type);
            Assert.True(EngineHost.RunUntil(() => menu.League.Items.Count > 0, 5));
            EngineHost.Quit();
        }

        // searches, then taps the row of the player named
        private static void Tap(LineListTableContext table, string name, Action search)
        {
            search();
            // the lookup runs again on every frame, so it finds rows that arrive after the search
            // replaces the table's items.
            Func<UserCellContext> row = () => table.Items.Items.Cast<UserCellContext>().FirstOrDefault(r => r.Data.rawData.Nickname == name);
            Assert.True(EngineHost.RunUntil(() => row() != null, 5));
            // the row is looked up once more for the tap, since the lookup above holds no row.
            row().ControlButton();
        }

        // runs the game's frames and the other player's updates until the condition holds, for a few seconds at most
        private static bool Until(Func<bool> condition, Action otherUpdate, float seconds = 10)
        {
            // the other client's update runs before each check, so replies it sends on seeing the
            // game's messages are handled within the same wait; the result is false if the time
            // runs out.
            return EngineHost.RunUntil(() =>
            {
                otherUpdate();
                return condition();
            }, seconds);
        }
    }
}
