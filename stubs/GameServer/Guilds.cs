// Stand-in for the game's master server: guilds, their members, invites, join requests and administration.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using QuaneRel.Client;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Services;
using QuaneRel.Events.Master;
using QuaneRel.Operations.Master;
using OperationCode = QuaneRel.Operations.Master.OperationCode;

namespace GameServer
{
    public partial class Server
    {
        private void RegisterGuilds()
        {
            _masterHandlers[(byte)OperationCode.GuildCreateOrAlter] = (s, r) =>
            {
                var q = Read<GuildCreateOrAlterRequest>(r);
                var user = s.User.DbEntity;
                var guild = FindGuild(user.GuildId ?? 0);
                if (guild == null)
                {
                    if (!NameFree(q.Name, null) || user.Level < StaticData.GuildCreatorMinPlayerLevel || user.Gold < StaticData.GuildCreationGoldPrice)
                        return Ok(new GuildCreateOrAlterResponse { Success = false, Guild = new Guild.PublishedInfo() });
                    user.ChangeGold(-StaticData.GuildCreationGoldPrice);
                    guild = new Guild(user, q.Name, q.Status) { Id = _nextId++ };
                    _guilds[guild.Id] = guild;
                    Join(guild, user, GuildPromotion.Level.Admin);
                }
                else if (guild.AdminUserId != user.Id)
                    return Fail(-3, "Not the admin");
                guild.Image = q.Image;
                guild.Flag = q.Flag;
                guild.Country = q.Country;
                guild.Status = q.Status;
                if (!string.IsNullOrEmpty(q.Name) && NameFree(q.Name, guild))
                    guild.Name = q.Name;
                GuildChanged(guild);
                return Ok(new GuildCreateOrAlterResponse { Success = true, Guild = GuildInfo(guild, true) });
            };
            _masterHandlers[(byte)OperationCode.GuildGetInfoByName] = (s, r) =>
            {
                var q = Read<GuildGetInfoByNameRequest>(r);
                var guild = q.Id != null ? FindGuild(q.Id.Value) : _guilds.Values.FirstOrDefault(g => string.Equals(g.Name, q.Name, StringComparison.OrdinalIgnoreCase));
                return guild == null ? Fail(-3, "No such guild") : Ok(new GuildGetInfoByNameResponse { GuildInfo = GuildInfo(guild, true) });
            };
            _masterHandlers[(byte)OperationCode.FindMatchingGuilds] = (s, r) =>
            {
                var name = Read<FindMatchingGuildsRequest>(r).GuildName ?? "";
                return Ok(new FindMatchingGuildsResponse { Guilds = _guilds.Values.Where(g => g.Name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0).Select(g => GuildInfo(g, false)).ToArray() });
            };
            _masterHandlers[(byte)OperationCode.GetGuildsByXP] = (s, r) =>
                Ok(new GuildListResponse { Guilds = _guilds.Values.OrderByDescending(g => g.XpSum).Take(50).Select(g => GuildInfo(g, false)).ToArray() });
            _masterHandlers[(byte)OperationCode.GetGuildJoinRecommendations] = (s, r) =>
                Ok(new GuildListResponse { Guilds = _guilds.Values.Where(g => g.Status != Guild.JoinStatus.WithInvite && !Full(g)).Select(g => GuildInfo(g, false)).ToArray() });
            _masterHandlers[(byte)OperationCode.GuildJoin] = (s, r) =>
            {
                var user = s.User.DbEntity;
                var guild = _guilds.Values.FirstOrDefault(g => g.Name == Read<GuildJoinRequest>(r).GuildName);
                if (guild == null || user.GuildId != null || Full(guild))
                    return Fail(-3, "Can't join");
                var invited = user.GuildInvites.Any(i => i.GuildId == guild.Id);
                if (guild.Status == Guild.JoinStatus.Anyone || invited)
                {
                    Join(guild, user, GuildPromotion.Level.Lowest);
                    foreach (var admin in Admins(guild))
                        Push(admin, invited ? (byte)EventCode.GuildUserInviteAccepted : (byte)EventCode.GuildUserJoinRequestAccepted, new PublicUsedDataEvent { User = Published(user) });
                    GuildChanged(guild);
                    return Ok(new GuildJoinResponse { Response = GuildJoinResponse.ResponseType.Joined, Guild = GuildInfo(guild, true) });
                }
                if (guild.Status == Guild.JoinStatus.WithInvite)
                    return Fail(-3, "The guild takes invited users only");
                guild.UsersRequested.Add(user);
                user.GuildIdRequested = guild.Id;
                foreach (var admin in Admins(guild))
                    Push(admin, (byte)EventCode.GuildUserJoinRequested, new PublicUsedDataEvent { User = Published(user) });
                return Ok(new GuildJoinResponse { Response = GuildJoinResponse.ResponseType.Requested, Guild = GuildInfo(guild, false) });
            };
            _masterHandlers[(byte)OperationCode.GuildRejectInvite] = (s, r) =>
            {
                var guild = FindGuild(Read<GuildRejectInviteRequest>(r).GuildId);
                if (guild == null || s.User.DbEntity.GuildInvites.RemoveWhere(i => i.GuildId == guild.Id) == 0)
                    return Fail(-3, "No such invite");
                guild.UserInvites.RemoveWhere(i => i.UserId == s.User.Id);
                foreach (var admin in Admins(guild))
                    Push(admin, (byte)EventCode.GuildUserInviteRejected, new PublicUsedDataEvent { User = Published(s.User) });
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.GuildCancelAskJoin] = (s, r) =>
            {
                var guild = FindGuild(s.User.DbEntity.GuildIdRequested ?? 0);
                if (guild == null || guild.UsersRequested.RemoveWhere(u => u.Id == s.User.Id) == 0)
                    return Fail(-3, "No join request");
                s.User.DbEntity.GuildIdRequested = null;
                foreach (var admin in Admins(guild))
                    Push(admin, (byte)EventCode.GuildUserJoinRequestCancelled, new PublicUsedDataEvent { User = Published(s.User) });
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.GuildLeave] = (s, r) =>
            {
                var guild = FindGuild(s.User.DbEntity.GuildId ?? 0);
                return guild == null ? Fail(-3, "Not in a guild") : Do(() => Leave(guild, s.User.DbEntity, (byte)EventCode.GuildUserLeaved));
            };
            _masterHandlers[(byte)OperationCode.GuildInviteOrAcceptJoin] = (s, r) =>
            {
                var q = Read<GuildInviteOrAcceptJoinRequest>(r);
                var guild = Managed(s, GuildPromotion.Permissions.Inviting);
                var other = q.Id != null ? FindUser(q.Id.Value)?.DbEntity : Users().FirstOrDefault(u => u.Nickname == q.NickName);
                if (guild == null || other == null || other.GuildId != null || Full(guild))
                    return Fail(-3, "Can't invite");
                if (guild.UsersRequested.RemoveWhere(u => u.Id == other.Id) > 0)
                {
                    other.GuildIdRequested = null;
                    Join(guild, other, GuildPromotion.Level.Lowest);
                    Push(other.Id, (byte)EventCode.GuildJoinRequestAccepted, new GuildPublicDataEvent { Guild = GuildInfo(guild, true) });
                    GuildChanged(guild);
                }
                else if (other.GuildInvites.All(i => i.GuildId != guild.Id))
                {
                    var invite = new GuildInvite { Id = _nextId++, GuildId = guild.Id, UserId = other.Id, UserPublishedInfo = Published(other), GuildPublishedInfo = GuildInfo(guild, false) };
                    other.GuildInvites.Add(invite);
                    guild.UserInvites.Add(invite);
                    Push(other.Id, (byte)EventCode.GuildInviteReceived, new GuildPublicDataEvent { Guild = GuildInfo(guild, false) });
                    foreach (var admin in Admins(guild).Where(a => a != s.User.Id))
                        Push(admin, (byte)EventCode.GuildUserInviteIssued, new PublicUsedDataEvent { User = Published(other) });
                }
                return Ok(new GuildInviteOrAcceptJoinResponse { Success = true, User = Published(other) });
            };
            _masterHandlers[(byte)OperationCode.GuildRejectUser] = (s, r) =>
            {
                var guild = Managed(s, GuildPromotion.Permissions.Inviting);
                var other = FindUser(Read<GuildRejectUserRequest>(r).Id)?.DbEntity;
                if (guild == null || other == null)
                    return Fail(-3, "Can't reject");
                if (guild.UsersRequested.RemoveWhere(u => u.Id == other.Id) > 0)
                {
                    other.GuildIdRequested = null;
                    Push(other.Id, (byte)EventCode.GuildJoinRequestRejected, new GuildPublicDataEvent { Guild = GuildInfo(guild, false) });
                }
                else if (other.GuildInvites.RemoveWhere(i => i.GuildId == guild.Id) > 0)
                {
                    guild.UserInvites.RemoveWhere(i => i.UserId == other.Id);
                    Push(other.Id, (byte)EventCode.GuildInviteCancelled, new GuildPublicDataEvent { Guild = GuildInfo(guild, false) });
                }
                else if (other.GuildId == guild.Id && other.Id != guild.AdminUserId)
                    Leave(guild, other, (byte)EventCode.GuildUserKicked);
                else
                    return Fail(-3, "Nothing to reject");
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.GuildSetOwner] = (s, r) =>
            {
                var guild = Managed(s, GuildPromotion.Permissions.OwnerChange);
                var other = FindUser(Read<GuildSetOwnerRequest>(r).UserId)?.DbEntity;
                if (guild == null || other == null || other.GuildId != guild.Id || other == s.User.DbEntity)
                    return Fail(-3, "Can't hand over");
                guild.AdminUserId = other.Id;
                Promote(other, GuildPromotion.Level.Admin);
                Promote(s.User.DbEntity, GuildPromotion.Level.Legend);
                GuildChanged(guild);
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.GuildSetSignature] = (s, r) => AlterGuild(s, g => g.Signature = Read<SetGuildSignatureRequest>(r).Signature);
            _masterHandlers[(byte)OperationCode.GuildSetBadgeCustom] = (s, r) => AlterGuild(s, g =>
            {
                g.BadgeCustomData = Read<GuildSetBadgeCustomRequest>(r).Data;
                g.GuildBadgePresetInfoId = null;
            });
            _masterHandlers[(byte)OperationCode.GuildSetBadgeByPreset] = (s, r) =>
            {
                StaticData.GuildBadgePresets.TryGetValue(Read<GuildSetBadgeByPresetRequest>(r).PresetId, out var preset);
                var guild = Managed(s, GuildPromotion.Permissions.AdministrationAdvanced);
                if (guild == null || preset == null)
                    return Fail(-3, "Can't set the badge");
                var user = s.User.DbEntity;
                if (guild.Badges.All(b => b.GuildBadgePresetInfoId != preset.Id))
                {
                    if (user.Coins < preset.CoinsPrice || user.Gold < preset.GoldPrice)
                        return Fail(-3, "Not enough currency");
                    user.ChangeCoins(-preset.CoinsPrice);
                    user.ChangeGold(-preset.GoldPrice);
                    guild.Badges.Add(new GuildBadge { Id = _nextId++, GuildBadgePresetInfoId = preset.Id, GuildId = guild.Id });
                }
                guild.GuildBadgePresetInfoId = preset.Id;
                guild.BadgeCustomData = null;
                GuildChanged(guild);
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.GuildSetName] = (s, r) =>
            {
                var name = Read<GuildSetNameRequest>(r).Name;
                var guild = Managed(s, GuildPromotion.Permissions.AdministrationAdvanced);
                var response = guild == null ? GuildSetNameResponse.ResponseType.AccessRightsError
                    : name.Length < StaticData.GuildNameLengthMin || name.Length > StaticData.GuildNameLengthMax ? GuildSetNameResponse.ResponseType.NameHasWrongLength
                    : !NameFree(name, guild) ? GuildSetNameResponse.ResponseType.NameAlreadyExists
                    : GuildSetNameResponse.ResponseType.Ok;
                if (response == GuildSetNameResponse.ResponseType.Ok)
                {
                    guild.Name = name;
                    GuildChanged(guild);
                }
                return Ok(new GuildSetNameResponse(response));
            };
            _masterHandlers[(byte)OperationCode.GuildSetUserPromotionLevel] = (s, r) =>
            {
                var q = Read<GuildSetUserPromotionLevelRequest>(r);
                var guild = Managed(s, GuildPromotion.Permissions.Promoting);
                var other = FindUser(q.UserId)?.DbEntity;
                if (guild == null || other == null || other.GuildId != guild.Id || other.Id == guild.AdminUserId || q.Level <= GuildPromotion.Level.Admin)
                    return Fail(-3, "Can't promote");
                Promote(other, q.Level);
                GuildChanged(guild);
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.GuildBattleCheckIn] = (s, r) =>
            {
                var guild = FindGuild(s.User.DbEntity.GuildId ?? 0);
                if (guild == null || guild.UsersCount < StaticData.GuildBattleMinUsers)
                    return Fail(-3, "No guild battle");
                s.Send((byte)EventCode.GuildBattleData, new GuildBattleDataEvent { State = GuildBattleDataEvent.BattleState.CheckedIn });
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.GuildRetrieveFirstJoinReward] = (s, r) =>
            {
                var user = s.User.DbEntity;
                if (!user.GuildFirstJoinRewarded || user.GuildFirstJoinRewardReceived)
                    return Fail(-3, "No reward");
                user.GuildFirstJoinRewardReceived = true;
                user.ChangeGold(StaticData.GuildFirstJoinRewardGold);
                return Ok();
            };
        }

        private Guild FindGuild(int id)
        {
            Guild guild;
            return _guilds.TryGetValue(id, out guild) ? guild : null;
        }

        private IEnumerable<int> GuildMembers(Guild guild)
        {
            return guild == null ? new int[0] : guild.GetUsersThreaded();
        }

        private IEnumerable<int> Admins(Guild guild)
        {
            return GuildMembers(guild).Where(id => (guild.GetPromotionPermissionsMask(FindUser(id).DbEntity.GuildPromotionLevel) & GuildPromotion.Permissions.Inviting) != 0);
        }

        private bool Full(Guild guild)
        {
            return StaticData.GuildMaxUsers > 0 && guild.UsersCount >= StaticData.GuildMaxUsers;
        }

        private bool NameFree(string name, Guild guild)
        {
            return !string.IsNullOrEmpty(name) && name.Length >= StaticData.GuildNameLengthMin && name.Length <= StaticData.GuildNameLengthMax &&
                   _guilds.Values.All(g => g == guild || !string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The user's guild when the user's promotion level allows the action.
        /// </summary>
        private Guild Managed(Session s, GuildPromotion.Permissions permission)
        {
            var guild = FindGuild(s.User.DbEntity.GuildId ?? 0);
            return guild != null && (guild.GetPromotionPermissionsMask(s.User.DbEntity.GuildPromotionLevel) & permission) != 0 ? guild : null;
        }

        private OperationResponse AlterGuild(Session s, Action<Guild> change)
        {
            var guild = Managed(s, GuildPromotion.Permissions.AdministrationAdvanced);
            if (guild == null)
                return Fail(-3, "No rights");
            change(guild);
            GuildChanged(guild);
            return Ok();
        }

        private void Join(Guild guild, User user, GuildPromotion.Level level)
        {
            guild.AddUserThreaded(user);
            // the admin founds the guild, which counts that join itself
            if (level != GuildPromotion.Level.Admin)
                guild.UserJoinCounter++;
            user.GuildId = guild.Id;
            user.GuildIdRequested = null;
            Promote(user, level);
            user.GuildFirstJoinRewarded |= level != GuildPromotion.Level.Admin;
            foreach (var invite in user.GuildInvites.ToArray())
                FindGuild(invite.GuildId ?? 0)?.UserInvites.Remove(invite);
            user.GuildInvites.Clear();
        }

        private void Leave(Guild guild, User user, byte code)
        {
            // Guild.RemoveUserThreaded can't find the member: a UserRef made from the user equals no stored one
            guild.LockUsers(users => users.RemoveWhere(u => u.Id == user.Id));
            guild.UserLeaveCounter++;
            user.GuildId = null;
            user.GuildPublishedInfo = null;
            user.GuildPromotionLevel = GuildPromotion.Level.None;
            if (code == (byte)EventCode.GuildUserKicked)
                Push(user.Id, (byte)EventCode.GuildYouKicked, new GuildPublicDataEvent { Guild = GuildInfo(guild, false) });
            if (guild.UsersCount == 0)
            {
                _guilds.Remove(guild.Id);
                return;
            }
            if (guild.AdminUserId == user.Id)
            {
                var admin = FindUser(guild.GetUsersThreaded().First()).DbEntity;
                guild.AdminUserId = admin.Id;
                Promote(admin, GuildPromotion.Level.Admin);
            }
            foreach (var member in GuildMembers(guild))
                Push(member, code, new PublicUsedDataEvent { User = Published(user) });
            GuildChanged(guild);
        }

        private void Promote(User user, GuildPromotion.Level level)
        {
            user.GuildPromotionLevel = level;
            Push(user.Id, (byte)EventCode.GuildPromotionLevelChanged, new GuildPromotionLevelChangedEvent { Level = level });
        }

        /// <summary>
        /// Refreshes what the members keep of the guild and sends them its internal data.
        /// </summary>
        private void GuildChanged(Guild guild)
        {
            guild.XpSum = GuildMembers(guild).Sum(id => FindUser(id).DbEntity.XP);
            var info = GuildInfo(guild, true);
            var data = new GuildInternalDataEvent
            {
                Members = info.Members,
                Info = info,
                Requests = guild.UsersRequested.Select(u => Published(FindUser(u.Id))).ToArray(),
                Invites = guild.UserInvites.Select(i => Published(FindUser(i.UserId ?? 0))).ToArray(),
            };
            foreach (var member in GuildMembers(guild))
            {
                FindUser(member).DbEntity.GuildPublishedInfo = info;
                Push(member, (byte)EventCode.GuildInternalData, data);
            }
        }

        private Guild.PublishedInfo GuildInfo(Guild guild, bool full)
        {
            var admin = FindUser(guild.AdminUserId ?? 0);
            return new Guild.PublishedInfo
            {
                Id = guild.Id,
                Name = guild.Name,
                Image = guild.Image,
                Flag = guild.Flag,
                League = guild.League,
                Country = guild.Country,
                XpSum = guild.XpSum,
                Admin = admin == null ? new User.PublishedInfo() : Published(admin),
                Status = guild.Status,
                Members = full ? GuildMembers(guild).Select(id => Published(FindUser(id))).ToArray() : null,
                UserLeaveCounter = guild.UserLeaveCounter,
                UserJoinCounter = guild.UserJoinCounter,
                TournamentXP = guild.TournamentXP,
                Signature = guild.Signature,
                BadgeCustomData = guild.BadgeCustomData,
                GuildBadgePresetInfoId = guild.GuildBadgePresetInfoId,
            };
        }
    }
}
