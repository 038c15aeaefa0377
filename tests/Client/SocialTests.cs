/*
 * Exercises the master server's social features with pairs of freshly registered clients: party
 * lobby, chat, guilds, friends and profile. Each step sends a request, awaits its result while
 * pumping the other client too, then waits with Until for the other side to see the change. A
 * client handles pushes only during its own Update, so the client that must react is always
 * pumped. Names built from a user id keep guilds and nicknames unique on the server these tests
 * share.
 */
using System.Linq;
using QuaneRel.Client;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Events.Shared;
using QuaneRel.Operations.Master;
using Xunit;

namespace QuaneRel.Tests.Client
{
    public class SocialTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _f;

        public SocialTests(ServerFixture f)
        {
            _f = f;
        }

        [Fact]
        public void C4_PartyLobbyInviteAcceptChatReadyAndLeave()
        {
            QuaneRelClient a = _f.Registered(), b = _f.Registered();
            // The lobby is read only after CurrentLobby is set, because the create result arrives
            // before the lobby itself.
            Assert.True(ServerFixture.Await(a, a.MasterService.LobbyService.CreateLobby(3)));
            ServerFixture.Until(a, () => a.MasterService.LobbyService.CurrentLobby != null);
            var lobby = a.MasterService.LobbyService.CurrentLobby;
            Assert.True(ServerFixture.Await(a, lobby.Invites.SetInvites(new[] { b.User.Id })));
            // b is pumped to receive the invite, and a is pumped alongside so its side of the
            // exchange keeps moving.
            ServerFixture.Until(b, () => b.MasterService.LobbyService.UserInvitesService.Invites.Count == 1, a);

            Assert.True(ServerFixture.Await(b, b.MasterService.LobbyService.UserInvitesService.AcceptInvite(lobby.Info.Guid)));
            // Joining is done once b holds the lobby and a's copy shows b in slot index 1.
            ServerFixture.Until(b, () => b.MasterService.LobbyService.CurrentLobby != null && lobby.Slots.Slots[1].PlacedUser.Id == b.User.Id, a);
            Assert.Equal(a.User.Id, b.MasterService.LobbyService.CurrentLobby.Host.Id);

            ChatMessageEvent heard = null;
            b.Chat.OnChatMessageReceived += e => heard = e;
            Assert.True(ServerFixture.Await(a, a.MasterService.LobbyService.SendChatMessage("ready?"), b));
            ServerFixture.Until(b, () => heard != null, a);
            Assert.Equal("ready?", heard.Message);

            Assert.True(ServerFixture.Await(b, b.MasterService.LobbyService.ConfirmReady(), a));
            // Confirming ready puts b into matching. It is cancelled before leaving, so the lobby
            // is not left while matching.
            Assert.True(b.MasterService.IsInMatching);
            Assert.True(ServerFixture.Await(b, b.MasterService.LobbyService.CancelReady(), a));
            Assert.True(ServerFixture.Await(b, b.MasterService.LobbyService.LeaveLobby(), a));
            // A slot whose placed user has id 0 is empty in a's view once b has left.
            ServerFixture.Until(a, () => lobby.Slots.Slots[1].PlacedUser.Id == 0, b);
            Assert.Null(b.MasterService.LobbyService.CurrentLobby);
        }

        [Fact]
        public void C5_GlobalAndPrivateChat()
        {
            QuaneRelClient a = _f.Registered(), b = _f.Registered();
            ChatMessageEvent heard = null;
            // the global chat carries the other players' messages too: only a's are heard here
            b.Chat.OnChatMessageReceived += e => heard = e.UserIdFrom == a.User.Id ? e : heard;
            a.Chat.SendChatMessage("hello all", ChatMessageType.Global);
            ServerFixture.Until(b, () => heard != null, a);
            Assert.Equal("hello all", heard.Message);

            // Reset so that only the private message can satisfy the next wait. The same filter
            // keeps other senders out.
            heard = null;
            a.Chat.SendChatMessage("psst", b.User.Id);
            ServerFixture.Until(b, () => heard != null, a);
            Assert.Equal(ChatMessageType.Private, heard.Type);
            Assert.Equal("psst", heard.Message);
        }

        [Fact]
        public void C6_GuildCreateFindJoinAdministerAndLeave()
        {
            QuaneRelClient a = _f.Registered(), b = _f.Registered();
            var name = "Guild" + a.User.Id;
            var created = ServerFixture.Await(a, a.MasterService.GuildService.Admin.CreateOrAlter("flag", "DE", "image", Guild.JoinStatus.Anyone, name));
            Assert.True(created.Success);
            // The test expects a's gold to be 40 once the guild is created.
            Assert.Equal(40, a.User.DbEntity.Gold);
            Assert.True(a.MasterService.GuildService.Admin.IsAdmin);

            var guilds = b.MasterService.GuildService;
            // All four requests are sent before any is awaited. Each Await pumps b until that
            // request's result is in, in order.
            var matching = guilds.FindMatchingGuilds(name);
            var info = guilds.RetrieveGuildInfo(name);
            var recommended = guilds.GetGuildJoinRecommendations();
            var join = guilds.Join(name);
            Assert.Contains(ServerFixture.Await(b, matching), g => g.Name == name);
            Assert.Equal(a.User.Id, ServerFixture.Await(b, info).AdminId);
            Assert.Contains(ServerFixture.Await(b, recommended), g => g.Name == name);
            var joined = ServerFixture.Await(b, join);
            Assert.Equal(GuildJoinResponse.ResponseType.Joined, joined.Response);
            Assert.True(b.MasterService.GuildService.InGuild);
            // Two members once a's copy has taken in b's join.
            ServerFixture.Until(a, () => a.MasterService.GuildService.Members.Count == 2, b);

            Assert.True(ServerFixture.Await(a, a.MasterService.GuildService.Admin.SetSignature("we ride"), b));
            ServerFixture.Until(b, () => b.MasterService.GuildService.Guild.Signature == "we ride", a);
            Assert.True(ServerFixture.Await(a, a.MasterService.GuildService.Admin.SetUserPromotionLevel(b.User.Id, GuildPromotion.Level.Veteran), b));
            ServerFixture.Until(b, () => b.User.DbEntity.GuildPromotionLevel == GuildPromotion.Level.Veteran, a);
            Assert.Equal(GuildSetNameResponse.ResponseType.Ok, ServerFixture.Await(a, a.MasterService.GuildService.Admin.ChangeGuildName(name + "s")).Response);
            // The first-join reward succeeds once. The second call is refused and leaves b's gold
            // unchanged from the value read between them.
            Assert.True(ServerFixture.Await(b, b.MasterService.GuildService.RetrieveFirstJoinReward()));
            var gold = b.User.DbEntity.Gold;
            Assert.False(ServerFixture.Await(b, b.MasterService.GuildService.RetrieveFirstJoinReward()));
            Assert.Equal(gold, b.User.DbEntity.Gold);

            Assert.True(ServerFixture.Await(b, b.MasterService.GuildService.Leave(), a));
            // a must see the member count drop back to 1, with only the admin left.
            ServerFixture.Until(a, () => a.MasterService.GuildService.Members.Count == 1, b);
            Assert.False(b.MasterService.GuildService.InGuild);
        }

        [Fact]
        public void UnknownGuildIsNeitherFoundNorJoined()
        {
            var a = _f.Registered();
            var info = a.MasterService.GuildService.RetrieveGuildInfo("No such guild");
            var join = a.MasterService.GuildService.Join("No such guild");
            // An unknown name gives an invalid info object, while the join result is null, not a
            // response.
            Assert.False(ServerFixture.Await(a, info).IsValid);
            Assert.Null(ServerFixture.Await(a, join));
            Assert.False(a.MasterService.GuildService.InGuild);
        }

        [Fact]
        public void InvitingAnUnknownPlayerIntoTheGuildFails()
        {
            var a = _f.Registered();
            Assert.True(ServerFixture.Await(a, a.MasterService.GuildService.Admin.CreateOrAlter("flag", "DE", "image", Guild.JoinStatus.Anyone, "Guild" + a.User.Id)).Success);
            // Inviting a nickname that matches no user yields null and leaves no pending invite.
            Assert.Null(ServerFixture.Await(a, a.MasterService.GuildService.Admin.InviteOrAcceptJoin("No such player")));
            Assert.Empty(a.MasterService.GuildService.Admin.Invites);
        }

        [Fact]
        public void C7_FriendsInviteAcceptStatusUnfriendAndBan()
        {
            QuaneRelClient a = _f.Registered(), b = _f.Registered();
            var friends = b.MasterService.FriendService;
            // The invite reaches b as an incoming invite that names a.
            Assert.True(ServerFixture.Await(a, a.MasterService.FriendService.SendInvite(b.User.Id), b));
            ServerFixture.Until(b, () => friends.IncomingInvites.Any(u => u.Id == a.User.Id), a);
            Assert.True(ServerFixture.Await(b, friends.AcceptInvite(a.User.Id), a));
            ServerFixture.Until(a, () => a.MasterService.FriendService.Friends.Any(f => f.User.Id == b.User.Id), b);

            var offline = false;
            friends.FriendWatcher.Offline += (s, e) => offline = true;
            // Disposing a's client makes the server report it offline, and b's FriendWatcher
            // raises Offline. Only b is pumped from here on.
            a.Dispose();
            ServerFixture.Until(b, () => offline);

            Assert.True(ServerFixture.Await(b, friends.Unfriend(a.User.Id)));
            Assert.Empty(friends.Friends);
            // Banning a works even once a is no longer a friend, and unbanning empties the list
            // again.
            Assert.True(ServerFixture.Await(b, friends.BanInviter(a.User.Id)));
            Assert.Contains(friends.BannedUsers, u => u.Id == a.User.Id);
            Assert.True(ServerFixture.Await(b, friends.UnbanInviter(a.User.Id)));
            Assert.Empty(friends.BannedUsers);
        }

        [Fact]
        public void C8_ProfileUsersAndSettings()
        {
            QuaneRelClient a = _f.Registered(), b = _f.Registered();
            var master = a.MasterService;
            var nickname = "Lancelot" + a.User.Id;
            // 0 means the nickname was reserved. The same name requested by b at the end must give
            // a non-zero result.
            Assert.Equal(0, ServerFixture.Await(a, master.ReserveChangeNickname(nickname, "FR")));
            Assert.Equal(nickname, a.User.DbEntity.Nickname);
            // The four lookups are issued together and awaited one by one below.
            var byNickname = b.MasterService.GetUser(nickname);
            var byIds = b.MasterService.GetUsers(new[] { a.User.Id, b.User.Id });
            var found = b.MasterService.FindMatchingUsers(nickname);
            var top = b.MasterService.GetUsersByXP(10, false);
            Assert.Equal(a.User.Id, ServerFixture.Await(b, byNickname).Id);
            Assert.True(ServerFixture.Await(b, byIds).ContainsKey(a.User.Id));
            // The nickname carries a's id, so the search matches exactly one user.
            Assert.Single(ServerFixture.Await(b, found));
            Assert.NotEmpty(ServerFixture.Await(b, top));

            // sent together: the client flushes its requests to the master at most once a second
            var results = new[]
            {
                master.SetUserSignature("bold"), master.SetAvatar("lion"), master.SetUserFlagged(b.User.Id, true, UserFlagType.LobbyGlobalChat),
                master.SetPublishingOnlineStatusMode(PublishingOnlineStatusMode.None), master.ChangePushSettings(true, "token"),
                master.SendModeratorFlagOnUserProfile(b.User.Id, "rude"), master.SetTutorialStep(QuaneRel.Db.Model.Entities.Static.TutorialType.Ftue, 2),
                master.SetTutorialFinished(QuaneRel.Db.Model.Entities.Static.TutorialType.Ftue),
            };
            Assert.All(results, r => Assert.True(ServerFixture.Await(a, r)));
            // Report answers at once with a bool, and SendRateUsResult returns nothing to await.
            Assert.True(master.Report("cheater", ReportType.Problem));
            master.SendRateUsResult(RateUsResultType.Later);

            // Values are read back from the server's own user record, so the updates are known to
            // have been stored there.
            var user = _f.Server.GetUser(a.User.Id);
            Assert.Equal("bold", user.Signature);
            Assert.Equal("lion", user.Avatar);
            Assert.True(user.IsPushEnabled);
            Assert.True(user.Tutorials.Single(t => t.TutorialType == QuaneRel.Db.Model.Entities.Static.TutorialType.Ftue).IsFinished);
            Assert.NotEqual(0, ServerFixture.Await(b, b.MasterService.ReserveChangeNickname(nickname, "DE")));
        }
    }
}
