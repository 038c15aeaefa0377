// Stand-in for the game's master server: chat, friends, guilds and party lobbies.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using QuaneRel;
using QuaneRel.Db.Model;
using QuaneRel.Client;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Services;
using QuaneRel.Events.Master;
using QuaneRel.Events.Shared;
using QuaneRel.MasterServer.LobbyMatchmaking.Core.Core;
using QuaneRel.MasterServer.LobbyMatchmaking.Core.Slots;
using QuaneRel.Operations;
using QuaneRel.Operations.Master;
using QuaneRel.Operations.Shared;
using OperationCode = QuaneRel.Operations.Master.OperationCode;

namespace GameServer
{
    /// <summary>
    /// A party lobby: its slots (user id or null), who is ready and who is invited.
    /// </summary>
    public class PartyLobby
    {
        public LobbyInfoValue Info;
        public int HostId;
        public int?[] Slots;
        public readonly HashSet<int> Ready = new HashSet<int>();
        public readonly HashSet<int> Invited = new HashSet<int>();
        public LobbyStateEnum State;
        public LobbyMatchmakingPropertiesValue Properties;

        public IEnumerable<int> Members => Slots.Where(s => s != null).Select(s => s.Value);
    }

    public partial class Server
    {
        private readonly Dictionary<int, Guild> _guilds = new Dictionary<int, Guild>();
        private readonly Dictionary<Guid, PartyLobby> _lobbies = new Dictionary<Guid, PartyLobby>();

        private void RegisterSocial()
        {
            _masterHandlers[(byte)SharedOperationCodes.ChatMessage] = Chat;
            _gameHandlers[(byte)SharedOperationCodes.ChatMessage] = Chat;
            _masterHandlers[(byte)OperationCode.LobbyChatMessage] = (s, r) =>
            {
                // the clan's chat for a clan member (the game's clan tab), else the party lobby's
                var q = Read<ChatMessageRequest>(r);
                var guild = FindGuild(s.User.DbEntity.GuildId ?? 0);
                if (guild != null)
                    q.Type = ChatMessageType.GuildOrFriends;
                var to = guild != null ? GuildMembers(guild) : LobbyOf(s.User.Id)?.Members ?? new int[0];
                return Check(to.Any() && SendChat(s, q, to), "Neither in a lobby nor in a guild");
            };

            _masterHandlers[(byte)OperationCode.FriendsSendInvite] = (s, r) => Befriend(s, r, (me, other) =>
            {
                if (HasLink(other, me.Id, UserFriendEntryType.OutgoingBan) || HasLink(me, other.Id, UserFriendEntryType.Friend))
                    return false;
                Link(me, other.Id, UserFriendEntryType.OutgoingInvite);
                Link(other, me.Id, UserFriendEntryType.IncomingInvite);
                return FriendEvent(other, me, UserFriendEventType.UserInvitedMe);
            });
            _masterHandlers[(byte)OperationCode.FriendsCancelInvite] = (s, r) => Befriend(s, r, (me, other) =>
                Unlink(me, other.Id, UserFriendEntryType.OutgoingInvite) && Unlink(other, me.Id, UserFriendEntryType.IncomingInvite) &&
                FriendEvent(other, me, UserFriendEventType.UserCancelledInvitingMe), false);
            _masterHandlers[(byte)OperationCode.FriendsAcceptInvite] = (s, r) => Befriend(s, r, (me, other) =>
            {
                if (!Unlink(me, other.Id, UserFriendEntryType.IncomingInvite) || !Unlink(other, me.Id, UserFriendEntryType.OutgoingInvite))
                    return false;
                Link(me, other.Id, UserFriendEntryType.Friend);
                Link(other, me.Id, UserFriendEntryType.Friend);
                return FriendEvent(other, me, UserFriendEventType.UserAcceptedMyInvite);
            });
            _masterHandlers[(byte)OperationCode.FriendsDeclineInvite] = (s, r) => Befriend(s, r, (me, other) =>
                Unlink(me, other.Id, UserFriendEntryType.IncomingInvite) && Unlink(other, me.Id, UserFriendEntryType.OutgoingInvite) &&
                FriendEvent(other, me, UserFriendEventType.UserDeclinedMyInvite), false);
            _masterHandlers[(byte)OperationCode.FriendsRemoveFriend] = (s, r) => Befriend(s, r, (me, other) =>
                Unlink(me, other.Id, UserFriendEntryType.Friend) && Unlink(other, me.Id, UserFriendEntryType.Friend) &&
                FriendEvent(other, me, UserFriendEventType.UserRemovedMe), false);
            _masterHandlers[(byte)OperationCode.FriendsBanInviter] = (s, r) => Befriend(s, r, (me, other) =>
            {
                foreach (var type in new[] { UserFriendEntryType.Friend, UserFriendEntryType.IncomingInvite, UserFriendEntryType.OutgoingInvite })
                {
                    Unlink(me, other.Id, type);
                    Unlink(other, me.Id, type);
                }
                Link(me, other.Id, UserFriendEntryType.OutgoingBan);
                Link(other, me.Id, UserFriendEntryType.IncomingBan);
                return FriendEvent(other, me, UserFriendEventType.UserBannedMe);
            });
            _masterHandlers[(byte)OperationCode.FriendsUnbanInviter] = (s, r) => Befriend(s, r, (me, other) =>
                Unlink(me, other.Id, UserFriendEntryType.OutgoingBan) && Unlink(other, me.Id, UserFriendEntryType.IncomingBan) &&
                FriendEvent(other, me, UserFriendEventType.UserUnbannedMe), false);

            RegisterGuilds();

            _masterHandlers[(byte)OperationCode.LobbyCreate] = (s, r) =>
            {
                var slots = Read<GenericRequest<int>>(r).Data;
                if (slots < 2 || LobbyOf(s.User.Id) != null)
                    return Fail(-3, "Can't create a lobby");
                var lobby = new PartyLobby { Info = new LobbyInfoValue(slots, Guid.NewGuid(), s.User.DbEntity.Nickname, s.User.Id), HostId = s.User.Id, Slots = new int?[slots] };
                lobby.Slots[0] = s.User.Id;
                _lobbies[lobby.Info.Guid] = lobby;
                EnterLobby(lobby, s.User.Id);
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.LobbySetInvitedUsersList] = (s, r) => Invite(s, Read<LobbySetInvitedUserListRequest>(r).UserIds, null);
            _masterHandlers[(byte)OperationCode.LobbyAddRemoveInvites] = (s, r) =>
            {
                var q = Read<LobbyAddRemoveInvitesRequest>(r);
                return Invite(s, q.AddInvitedUserIds ?? new int[0], q.RemoveInvitedUserIds ?? new int[0]);
            };
            _masterHandlers[(byte)OperationCode.LobbyAcceptInvite] = (s, r) =>
            {
                PartyLobby lobby;
                if (!_lobbies.TryGetValue(Read<LobbyByGuidRequest>(r).LobbyGuid, out lobby) || !lobby.Invited.Contains(s.User.Id) || !lobby.Slots.Contains(null))
                    return Fail(-3, "No such invite");
                LeaveLobby(s.User.Id);
                lobby.Invited.Remove(s.User.Id);
                var index = Array.IndexOf(lobby.Slots, null);
                lobby.Slots[index] = s.User.Id;
                foreach (var member in lobby.Members.Where(m => m != s.User.Id))
                {
                    // placed first: the invite leaves the list as used by a player who joined
                    Push(member, (byte)EventCode.LobbyPlayerPlaced, new LobbyPlayerPlacedEvent { User = Published(s.User), SlotIndex = index });
                    Push(member, (byte)EventCode.LobbyUserInvitesListUpdated, new LobbyUserInvitesListUpdatedEvent { RemovedIds = new[] { s.User.Id }, Added = new User.PublishedInfo[0] });
                }
                EnterLobby(lobby, s.User.Id);
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.LobbyRejectInvite] = (s, r) =>
            {
                PartyLobby lobby;
                if (!_lobbies.TryGetValue(Read<LobbyByGuidRequest>(r).LobbyGuid, out lobby) || !lobby.Invited.Remove(s.User.Id))
                    return Fail(-3, "No such invite");
                foreach (var member in lobby.Members)
                    Push(member, (byte)EventCode.LobbyUserInvitesListUpdated, new LobbyUserInvitesListUpdatedEvent { RemovedIds = new[] { s.User.Id }, Added = new User.PublishedInfo[0], IsRemovedRejectedByPlayer = true });
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.LobbyConfirmReady] = (s, r) => SetReady(s, true);
            _masterHandlers[(byte)OperationCode.LobbyCancelReady] = (s, r) => SetReady(s, false);
            _masterHandlers[(byte)OperationCode.LobbyLeave] = (s, r) => Check(LeaveLobby(s.User.Id), "Not in a lobby");
            _masterHandlers[(byte)OperationCode.LobbyKickPlayer] = (s, r) =>
            {
                var lobby = LobbyOf(s.User.Id);
                var userId = Read<LobbyKickPlayerRequest>(r).UserId;
                return Check(lobby != null && lobby.HostId == s.User.Id && userId != s.User.Id && LeaveLobby(userId, true), "Can't kick");
            };
            _masterHandlers[(byte)OperationCode.LobbyCancelMatchmaking] = (s, r) =>
            {
                var lobby = LobbyOf(s.User.Id);
                if (lobby == null || lobby.State != LobbyStateEnum.DelegatedToMatchmaking)
                    return Fail(-3, "Not matchmaking");
                CancelMatching(lobby.Members);
                SetLobbyState(lobby, LobbyStateEnum.AcceptingPlayers);
                return Ok();
            };
        }

        private OperationResponse Chat(Session s, OperationRequest r)
        {
            var q = Read<ChatMessageRequest>(r);
            IEnumerable<int> to;
            switch (q.Type)
            {
                case ChatMessageType.Global:
                    to = _online.Where(o => o.Value.IsGame == s.IsGame).Select(o => o.Key);
                    break;
                case ChatMessageType.Private:
                    to = new[] { q.ReceiverId ?? 0, s.User.Id };
                    break;
                case ChatMessageType.Lobby:
                    to = s.IsGame ? s.Match.Actors.Where(a => a.Session != null).Select(a => a.Session.User.Id) : LobbyOf(s.User.Id)?.Members ?? new int[0];
                    break;
                default:
                    to = GuildMembers(FindGuild(s.User.DbEntity.GuildId ?? 0));
                    break;
            }
            SendChat(s, q, to);
            return null;
        }

        private bool SendChat(Session s, ChatMessageRequest q, IEnumerable<int> to)
        {
            var user = s.User.DbEntity;
            var guild = FindGuild(user.GuildId ?? 0);
            var e = new ChatMessageEvent(q.Message, q.Type, user.Nickname, user.Id, user.Country) { GuildId = guild?.Id, GuildName = guild?.Name, GuildFlag = guild?.Flag };
            foreach (var userId in to.Distinct().ToArray())
            {
                Session session;
                if (_online.TryGetValue(userId, out session))
                    session.Send((byte)QuaneRel.Events.SharedEventCodes.ChatMessage, e);
            }
            return true;
        }

        private OperationResponse Befriend(Session s, OperationRequest r, Func<User, User, bool> change, bool answerWithUser = true)
        {
            var other = FindUser(Read<GenericRequest<int>>(r).Data);
            if (other == null || other.Id == s.User.Id || !change(s.User.DbEntity, other.DbEntity))
                return Fail(-3, "Not possible");
            return answerWithUser ? Ok(new GenericResponse<User.PublishedInfo> { Data = Published(other) }) : Ok();
        }

        private static bool HasLink(User user, int otherId, UserFriendEntryType type)
        {
            return user.Friends.Any(f => f.LinkedUserId == otherId && f.Type == type);
        }

        private void Link(User user, int otherId, UserFriendEntryType type)
        {
            user.Friends.Add(new UserFriendEntry(user.Id, otherId, Now, type) { Id = _nextId++ });
        }

        private static bool Unlink(User user, int otherId, UserFriendEntryType type)
        {
            return user.Friends.RemoveWhere(f => f.LinkedUserId == otherId && f.Type == type) > 0;
        }

        private User.PublishedInfo[] Linked(User user, UserFriendEntryType type)
        {
            return user.Friends.Where(f => f.Type == type).Select(f => FindUser(f.LinkedUserId ?? 0)).Where(u => u != null).Select(u => Published(u)).ToArray();
        }

        /// <summary>
        /// Tells the user what the other did; an offline user finds it among its friend events at its next login.
        /// </summary>
        private bool FriendEvent(User user, User other, UserFriendEventType type)
        {
            var entry = new UserFriendEntry(user.Id, other.Id, Now, type) { Id = _nextId++ };
            if (_online.ContainsKey(user.Id))
                Push(user.Id, (byte)EventCode.FriendEvent, new UserFriendEventEvent(entry) { TargetUserInfo = Published(other) });
            else
                user.FriendEvents.Add(entry);
            return true;
        }

        private void FriendStatusChanged(User user, byte code)
        {
            foreach (var friend in user.Friends.Where(f => f.Type == UserFriendEntryType.Friend && user.PublishingOnlineStatusMode != PublishingOnlineStatusMode.None))
                Push(friend.LinkedUserId ?? 0, code, code == (byte)EventCode.FriendOnline ? (object)new FriendStatusEvent(user.Id, null) : new GenericEvent<int> { Value = user.Id });
        }

        private PartyLobby LobbyOf(int userId)
        {
            return _lobbies.Values.FirstOrDefault(l => l.Members.Contains(userId));
        }

        private void EnterLobby(PartyLobby lobby, int userId)
        {
            Push(userId, (byte)EventCode.LobbyChanged, new LobbyChangedEvent
            {
                Info = lobby.Info,
                Host = Published(FindUser(lobby.HostId)),
                StateCode = (int)lobby.State,
                MatchmakingProperties = lobby.Properties,
            });
            Push(userId, (byte)EventCode.LobbySlotsInitialization, new LobbySlotsInitializationEvent
            {
                SlotUsers = lobby.Slots.Select(id => id == null ? new User.PublishedInfo() : Published(FindUser(id.Value))).ToArray(),
                SlotModeCodes = lobby.Slots.Select(id => (int)SlotMode.PlaceForPlayer).ToArray(),
                SlotPlayerStateCodes = lobby.Slots.Select(id => (int)(id != null && lobby.Ready.Contains(id.Value) ? SlotPlayerState.Ready : SlotPlayerState.NotReadyYet)).ToArray(),
            });
            Push(userId, (byte)EventCode.LobbyUserInvitesListUpdated, new LobbyUserInvitesListUpdatedEvent
            {
                RemovedIds = new int[0],
                Added = lobby.Invited.Select(FindUser).Select(u => Published(u)).ToArray(),
                IsReinitialize = true,
            });
        }

        private OperationResponse Invite(Session s, int[] add, int[] remove)
        {
            var lobby = LobbyOf(s.User.Id);
            if (lobby == null || add.Any(id => FindUser(id) == null))
                return Fail(-3, "Can't invite");
            remove = remove ?? lobby.Invited.Except(add).ToArray();
            add = add.Except(lobby.Invited).Except(lobby.Members).ToArray();
            if (lobby.Invited.Count - remove.Length + add.Length > StaticData.LobbyInvitesMaximumNumber)
                return Fail(-3, "Too many invites");
            Container<LobbyInfoValue> info = lobby.Info;
            foreach (var id in remove.Where(lobby.Invited.Remove))
                Push(id, (byte)EventCode.LobbyMyInviteRemoved, new LobbyInfoEvent { Lobby = new[] { info } });
            foreach (var id in add)
            {
                lobby.Invited.Add(id);
                Push(id, (byte)EventCode.LobbyMyInviteAdded, new LobbyInfoEvent { Lobby = new[] { info } });
            }
            foreach (var member in lobby.Members)
                Push(member, (byte)EventCode.LobbyUserInvitesListUpdated, new LobbyUserInvitesListUpdatedEvent
                {
                    RemovedIds = remove,
                    Added = add.Select(FindUser).Select(u => Published(u)).ToArray(),
                });
            return Ok();
        }

        private OperationResponse SetReady(Session s, bool ready)
        {
            var lobby = LobbyOf(s.User.Id);
            if (lobby == null || (ready ? !lobby.Ready.Add(s.User.Id) : !lobby.Ready.Remove(s.User.Id)))
                return Fail(-3, "Not possible");
            var index = Array.IndexOf(lobby.Slots, s.User.Id);
            foreach (var member in lobby.Members)
                Push(member, (byte)EventCode.LobbySlotPlayerStateChanged, new LobbySlotPlayerStateChangedEvent
                {
                    SlotIndex = index,
                    PlayerStateCode = (int)(ready ? SlotPlayerState.Ready : SlotPlayerState.NotReadyYet),
                });
            if (!ready && lobby.State == LobbyStateEnum.DelegatedToMatchmaking)
            {
                CancelMatching(lobby.Members);
                SetLobbyState(lobby, LobbyStateEnum.AcceptingPlayers);
            }
            else if (ready)
                TryMatchLobby(lobby);
            return Ok();
        }

        private void SetLobbyState(PartyLobby lobby, LobbyStateEnum state)
        {
            lobby.State = state;
            foreach (var member in lobby.Members)
                Push(member, (byte)EventCode.LobbyStateChangedWithData, new LobbyStateChangedWithDataEvent { StateCode = (byte)state, Data = lobby.Properties });
        }

        /// <summary>
        /// Takes the user out of its lobby; the others see the slot emptied and, if the host left, the new host.
        /// </summary>
        private bool LeaveLobby(int userId, bool kicked = false)
        {
            var lobby = LobbyOf(userId);
            if (lobby == null)
                return false;
            if (lobby.State == LobbyStateEnum.DelegatedToMatchmaking)
            {
                CancelMatching(lobby.Members);
                SetLobbyState(lobby, LobbyStateEnum.AcceptingPlayers);
            }
            var index = Array.IndexOf(lobby.Slots, userId);
            lobby.Slots[index] = null;
            lobby.Ready.Remove(userId);
            Push(userId, (byte)EventCode.LobbyChanged, new GenericEvent<bool> { Value = kicked });
            if (!lobby.Members.Any())
            {
                _lobbies.Remove(lobby.Info.Guid);
                foreach (var invited in lobby.Invited)
                    Push(invited, (byte)EventCode.LobbyMyInviteRemoved, new LobbyInfoEvent { Lobby = new Container<LobbyInfoValue>[] { lobby.Info } });
                return true;
            }
            var hostLeft = lobby.HostId == userId;
            if (hostLeft)
                lobby.HostId = lobby.Members.First();
            foreach (var member in lobby.Members)
            {
                Push(member, (byte)EventCode.LobbyPlayerRemoved, new LobbyPlayerRemovedEvent { SlotIndex = index, WasKicked = kicked });
                if (hostLeft)
                    Push(member, (byte)EventCode.LobbyHostChanged, new GenericEvent<User.PublishedInfo> { Value = Published(FindUser(lobby.HostId)) });
            }
            return true;
        }
    }
}
