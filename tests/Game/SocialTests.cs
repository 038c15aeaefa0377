using System;
using System.Collections.Generic;
using System.Linq;
using Ninject;
using QuaneRel.Context.Menu.Orden;
using QuaneRel.Contexts.UserProfile.Search;
using QuaneRel.Profiles.Orden;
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
    /// The game's social jobs from its start: guilds, friends and chat, with a second player driven from the test.
    /// </summary>
    public class SocialTests : IClassFixture<ServerFixture>
    {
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
                var id = (int)device.Start(typeof(SocialStarts), nameof(SocialStarts.Clan), _f.Server.MasterAddress, device.DataPath, clan, (Action)other.Update,
                    (Action)(() => other.MasterService.GuildService.Join(clan)));
                var user = _f.Server.GetUser(id);
                Assert.NotNull(user.GuildId);
                Assert.Equal(user.GuildId, other.User.DbEntity.GuildId);
                Assert.Equal(_f.Server.NewUser.Gold - _f.Server.StaticData.GuildCreationGoldPrice, user.Gold);
                Assert.Equal("we ride", other.MasterService.GuildService.Guild.Signature);
            }
        }

        [Fact]
        public void G15_AClanFoundByTheSearchIsJoinedFromItsRowAndLeftAgain()
        {
            var other = _f.Registered();
            var clan = "Open" + other.User.Id;
            Assert.True(ServerFixture.Await(other, other.MasterService.GuildService.Admin.CreateOrAlter("flag", "DE", "image", Guild.JoinStatus.Anyone, clan)).Success);
            using (var device = new Device())
            {
                var id = (int)device.Start(typeof(SocialStarts), nameof(SocialStarts.SearchJoinAndLeave), _f.Server.MasterAddress, device.DataPath, clan);
                Assert.Null(_f.Server.GetUser(id).GuildId);
                var info = ServerFixture.Await(other, other.MasterService.GuildService.RetrieveGuildInfo(other.User.DbEntity.GuildId.Value));
                Assert.Equal(new[] { 1, 1 }, new[] { info.UserJoinCounter - info.UserLeaveCounter, info.UserLeaveCounter });
            }
        }

        [Fact]
        public void G16_AFriendRequestIsAcceptedAndAnotherBlocked()
        {
            QuaneRelClient friend = _f.Registered(), pest = _f.Registered();
            using (var device = new Device())
            {
                var id = (int)device.Start(typeof(SocialStarts), nameof(SocialStarts.Friends), _f.Server.MasterAddress, device.DataPath,
                    (Action)(() => { friend.Update(); pest.Update(); }),
                    (Action<int>)(userId => friend.MasterService.FriendService.SendInvite(userId)),
                    (Action<int>)(userId => pest.MasterService.FriendService.SendInvite(userId)),
                    friend.User.DbEntity.Nickname, pest.User.DbEntity.Nickname);
                var friends = _f.Server.GetUser(id).Friends;
                Assert.Contains(friends, f => f.LinkedUserId == friend.User.Id && f.Type == UserFriendEntryType.Friend);
                Assert.Contains(friends, f => f.LinkedUserId == pest.User.Id && f.Type == UserFriendEntryType.OutgoingBan);
                Assert.DoesNotContain(friends, f => f.LinkedUserId == pest.User.Id && f.Type != UserFriendEntryType.OutgoingBan);
            }
        }

        [Fact]
        public void G17_GlobalChatBothWaysAndAClanInviteInTheChatOpensTheClanChat()
        {
            var other = _f.Registered();
            var heard = new List<string>();
            other.Chat.OnChatMessageReceived += e => heard.Add(e.Type + ":" + e.Message);
            var clan = "Chat" + other.User.Id;
            Assert.True(ServerFixture.Await(other, other.MasterService.GuildService.Admin.CreateOrAlter("flag", "DE", "image", Guild.JoinStatus.WithInvite, clan)).Success);
            using (var device = new Device())
            {
                var id = (int)device.Start(typeof(SocialStarts), nameof(SocialStarts.Chat), _f.Server.MasterAddress, device.DataPath, (Action)other.Update,
                    (Action<string>)(m => other.Chat.SendChatMessage(m, ChatMessageType.Global)),
                    (Action<int>)(userId => other.MasterService.GuildService.Admin.InviteOrAcceptJoin(userId)),
                    (Action<string>)(m => other.Chat.SendChatMessage(m, ChatMessageType.GuildOrFriends)),
                    (Func<string, bool>)heard.Contains);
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
            Starts.InMenu(master, dataPath);
            var kernel = MenuViewModel.Instance.Kernel;
            var guilds = NetworkManager.Instance.Client.MasterService.GuildService;
            var profile = ClanPanels(kernel);

            profile.ClanTabClick();
            var editor = profile.EditOrden;
            Assert.True(EngineHost.RunUntil(() => editor.Visible, 2));
            Assert.True(editor.NewOrden && editor.EditAllowed);
            editor.Name = " ab ";
            editor.Confirm();
            Assert.False(string.IsNullOrEmpty(editor.NameError));
            editor.Name = "  " + clan + " ";
            editor.OnAnyone();
            editor.Confirm();
            var panel = profile.OrdenLeaderboards;
            Assert.True(EngineHost.RunUntil(() => guilds.InGuild && panel.Visible && panel.IsAdmin, 10));
            Assert.Equal(clan, panel.Title);
            Assert.False(string.IsNullOrEmpty(guilds.Guild.BadgeCustomData));

            otherJoins();
            Assert.True(Until(() => guilds.Guild.Members.Length == 2, otherUpdate));
            panel.Signature = " we ride ";
            panel.ChangeSignature();
            Assert.True(Until(() => guilds.Guild.Signature == "we ride", otherUpdate));
            // a second for the other player to hear of it
            Until(() => false, otherUpdate, 1);

            var id = NetworkManager.Instance.Client.User.Id;
            EngineHost.Quit();
            return id;
        }

        // the menu's search window on its clan tab: the clan found, its row's button joins it, and once it is the player's own
        // clan the same button leaves it after the confirmation
        public static int SearchJoinAndLeave(string master, string dataPath, string clan)
        {
            Starts.InMenu(master, dataPath);
            var kernel = MenuViewModel.Instance.Kernel;
            var guilds = NetworkManager.Instance.Client.MasterService.GuildService;
            var search = Starts.Menu().MenuContext.Search;
            // the rows' member manager: nothing in the game hands it to the clan searcher (built with the menu before the log-in,
            // it can't be injected: the manager's header reads static data not loaded yet)
            search.OrdenSearcher.OrdenMemberManager = kernel.Get<OrdenMemberManager>();
            kernel.Get<IWindowsHandler>().ShowWindowByName(WindowType.Search);
            Assert.True(EngineHost.RunUntil(() => search.Visible, 5));
            search.SwitchClan();
            search.SearchPattern = clan;
            search.Search();
            Assert.True(EngineHost.RunUntil(() => search.TableContext.Items.Count == 1, 5));
            var row = (ClanCellContext)search.TableContext.Items.Items[0];
            Assert.Equal(clan, row.Name);
            Assert.True(EngineHost.RunUntil(() => row.ControlActive, 5));
            Assert.StartsWith("1/", row.MembersCount);

            row.ControlButton();
            var dialog = kernel.Get<DialogPopup>();
            Assert.True(EngineHost.RunUntil(() => guilds.InGuild && row.IsLocal && dialog.Visible, 5));
            Assert.Equal(clan, guilds.Guild.Name);
            Assert.StartsWith("2/", row.MembersCount);
            dialog.FirstOptionClick();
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
            var popup = menu.FriendRequestPopup;
            var friends = NetworkManager.Instance.Client.MasterService.FriendService;
            var id = NetworkManager.Instance.Client.User.Id;

            friendInvites(id);
            Assert.True(Until(() => popup.Visible && popup.UserName == friendName, othersUpdate));
            popup.Accept();
            Assert.True(Until(() => !popup.Visible && friends.Friends.Any(f => f.User.Nickname == friendName), othersUpdate));

            pestInvites(id);
            Assert.True(Until(() => popup.Visible && popup.UserName == pestName, othersUpdate));
            popup.Block();
            Assert.True(Until(() => !popup.Visible && friends.BannedUsers.Any(u => u.Nickname == pestName), othersUpdate));
            Assert.Empty(friends.IncomingInvites);

            EngineHost.Quit();
            return id;
        }

        public static int Chat(string master, string dataPath, Action otherUpdate, Action<string> otherSays, Action<int> otherInvites,
            Action<string> otherSaysInClan, Func<string, bool> otherHeard)
        {
            Starts.InMenu(master, dataPath);
            var kernel = MenuViewModel.Instance.Kernel;
            var menu = kernel.Get<MenuContext>();
            var chat = menu.Chat;
            var guilds = NetworkManager.Instance.Client.MasterService.GuildService;

            // the chat opens after a Facebook sign-in, and there is none: the window stays shut, the chat runs on
            menu.OpenChat();
            EngineHost.RunUntil(() => false, 0.5f);
            Assert.NotEqual(WindowType.Social, kernel.Get<IWindowsHandler>().Current.Type);
            chat.AcceptTerms();

            otherSays("hello all");
            Assert.True(Until(() => chat.GlobalMessages.Items.Any(m => m.ChatMessage == "hello all"), otherUpdate));
            chat.Message = "hello you";
            chat.SendMessage();
            Assert.True(Until(() => otherHeard("Global:hello you"), otherUpdate));

            otherInvites(NetworkManager.Instance.Client.User.Id);
            Assert.True(Until(() => chat.OrdenInvites.Count == 1, otherUpdate));
            var profile = ClanPanels(kernel);
            ((OrdenInviteContext)chat.OrdenInvites.Items[0]).RightBtnClick();
            Assert.True(Until(() => guilds.InGuild, otherUpdate));
            Assert.True(Until(() => profile.OrdenLeaderboards.Visible, otherUpdate));
            chat.ShowOrdenChat();
            Assert.True(chat.InputVisible && chat.OrdenScrollVisible);
            chat.Message = "hi clan";
            chat.SendMessage();
            Assert.True(Until(() => otherHeard("GuildOrFriends:hi clan"), otherUpdate));
            otherSaysInClan("welcome");
            Assert.True(Until(() => chat.OrdenMessages.Items.Any(m => m.ChatMessage == "welcome"), otherUpdate));
            Assert.DoesNotContain(chat.GlobalMessages.Items, m => m.ChatMessage == "welcome");

            var id = NetworkManager.Instance.Client.User.Id;
            EngineHost.Quit();
            return id;
        }

        // the profile's clan panels and with them the clans' member manager (OrdenMemberManager.Singleton): nothing in the game
        // sets them yet (built with the profile at the start, before the log-in, they would read static data not loaded yet)
        private static StatContext ClanPanels(IKernel kernel)
        {
            var profile = kernel.Get<StatContext>();
            profile.OrdenLeaderboards = kernel.Get<OrdenProfileContext>();
            profile.EditOrden = kernel.Get<EditOrdenContext>();
            profile.SearchContext = kernel.Get<SearchContext>();
            return profile;
        }

        // runs the game's frames and the other player's updates until the condition holds, for a few seconds at most
        private static bool Until(Func<bool> condition, Action otherUpdate, float seconds = 10)
        {
            return EngineHost.RunUntil(() =>
            {
                otherUpdate();
                return condition();
            }, seconds);
        }
    }
}
