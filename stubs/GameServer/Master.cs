// Stand-in for the game's master server: connection, accounts, profile, loadout and bonus operations.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using QuaneRel;
using QuaneRel.Client;
using QuaneRel.Common;
using QuaneRel.Common.GameBalance;
using QuaneRel.Common.Shared;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Db.Model.Services;
using QuaneRel.Events.Master;
using QuaneRel.MasterServer.Tournament;
using QuaneRel.Operations;
using QuaneRel.Operations.Master;
using ErrorCode = QuaneRel.Operations.ErrorCode;
using OperationCode = QuaneRel.Operations.Master.OperationCode;

namespace GameServer
{
    public partial class Server
    {
        private readonly Dictionary<string, UserAuthenticationToken> _tokens = new Dictionary<string, UserAuthenticationToken>();
        private readonly Dictionary<string, string> _signIns = new Dictionary<string, string>();
        private readonly Dictionary<int, List<MatchResults>> _pendingResults = new Dictionary<int, List<MatchResults>>();
        private readonly Dictionary<int, Dictionary<string, byte[]>> _clientStorage = new Dictionary<int, Dictionary<string, byte[]>>();
        private readonly TournamentState _tournament = new TournamentState { Id = 1, StartedAt = DateTime.UtcNow };

        /// <summary>
        /// What an identity provider would confirm: the token proves the account id (Facebook id, Google user id, Game Center
        /// player id). No provider can be asked here, so only tokens a test hands over this way are accepted.
        /// </summary>
        public void AddSignIn(string token, string accountId)
        {
            lock (_lock)
                _signIns[token] = accountId;
        }

        /// <summary>
        /// The users that the command line names (by user id, given from 1 in the order of registration): admins, and the
        /// banned ones with the end of their ban (null: for good).
        /// </summary>
        public readonly HashSet<int> AdminUsers = new HashSet<int>();
        public readonly Dictionary<int, DateTime?> BannedUsers = new Dictionary<int, DateTime?>();

        public User GetUser(int userId)
        {
            lock (_lock)
                return FindUser(userId)?.DbEntity;
        }

        private void RegisterMaster()
        {
            _masterHandlers[(byte)OperationCode.InitializeClientVersion] = InitializeClientVersion;
            _masterHandlers[(byte)OperationCode.Authenticate] = Authenticate;
            _masterHandlers[(byte)OperationCode.RestoreAuthKeyByFacebook] = RestoreAuthKey;
            _masterHandlers[(byte)OperationCode.RestoreAuthKeyByGameCenter] = RestoreAuthKey;
            _masterHandlers[(byte)OperationCode.RestoreAuthKeyByGooglePlayService] = RestoreAuthKey;
            _masterHandlers[(byte)OperationCode.DeleteAuthToken] = (s, r) =>
            {
                var token = s.User.DbEntity.AuthenticationTokens.FirstOrDefault(t => t.Id == Read<DeleteAuthTokenRequest>(r).Id);
                if (token == null)
                    return Fail(-3, "No such token");
                s.User.DbEntity.AuthenticationTokens.Remove(token);
                _tokens.Remove(_tokens.First(t => t.Value == token).Key);
                return Ok();
            };

            _masterHandlers[(byte)OperationCode.GetUser] = (s, r) =>
            {
                var q = Read<GetUserRequest>(r);
                var user = _users.Values.Select(u => u.DbEntity).FirstOrDefault(u => q.Id != null ? u.Id == q.Id : u.Nickname == q.NickName);
                return user == null ? Fail(-3, "No such user") : Ok(new GetUserResponse { User = Published(user) });
            };
            _masterHandlers[(byte)OperationCode.GetUsersById] = (s, r) =>
                Ok(new GetUsersResponse { Users = Read<GetUsersByIdRequest>(r).Ids.Select(FindUser).Where(u => u != null).Select(u => Published(u)).ToArray() });
            _masterHandlers[(byte)OperationCode.GetUsersByXP] = (s, r) => Top(s, Read<GetUsersByRequest>(r), u => u.XP);
            _masterHandlers[(byte)OperationCode.GetUsersByRating] = (s, r) => Top(s, Read<GetUsersByRequest>(r), u => u.Rating);
            _masterHandlers[(byte)OperationCode.GetUsersByFb] = (s, r) =>
            {
                var ids = Read<GetUsersByFbRequest>(r).FacebooksIds;
                return Ok(new GetUsersByFbResponse { Result = Users().Where(u => u.FacebookId != null && ids.Contains(u.FacebookId.Value)).Select(Published).ToArray() });
            };
            _masterHandlers[(byte)OperationCode.FindMatchingUsers] = (s, r) =>
            {
                var nickname = Read<FindMatchingUsersRequest>(r).Nickname;
                return Ok(new FindMatchingUsersResponse { Users = Users().Where(u => u.Nickname != null && u.Nickname.IndexOf(nickname, StringComparison.OrdinalIgnoreCase) >= 0).Select(Published).ToArray() });
            };
            _masterHandlers[(byte)OperationCode.ReserveChangeNickname] = (s, r) =>
            {
                var q = Read<ChangeNicknameRequest>(r);
                var user = s.User.DbEntity;
                if (Users().Any(u => u != user && string.Equals(u.Nickname, q.Nickname, StringComparison.OrdinalIgnoreCase)))
                    return Fail(1, "Nickname is taken");
                // a change that isn't free waits for its in-app purchase
                if (!user.HasFreeNicknameChange)
                    return Ok();
                user.HasFreeNicknameChange = false;
                user.Nickname = q.Nickname;
                user.Country = q.Country;
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.SetAvatar] = (s, r) => Do(() => s.User.DbEntity.Avatar = Read<SetAvatarRequest>(r).Avatar);
            _masterHandlers[(byte)OperationCode.SetUserSignature] = (s, r) =>
            {
                var signature = Read<SetUserSignatureRequest>(r).Signature;
                if (signature != null && StaticData.MaxUserSignatureLength > 0 && signature.Length > StaticData.MaxUserSignatureLength)
                    return Fail(-3, "Signature too long");
                s.User.DbEntity.Signature = signature;
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.SetUserAutoFlaggedForChat] = (s, r) =>
            {
                var q = Read<SetUserFlaggedRequest>(r);
                var flags = s.User.DbEntity.OutgoingFlags;
                flags.RemoveWhere(f => f.TargetUserId == q.UserId && (int)f.UserFlagType == q.TypeId);
                if (q.SetFlagged)
                    flags.Add(new UserFlag { TargetUserId = q.UserId, UserFlagType = (UserFlagType)q.TypeId });
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.SetPublishingOnlineStatusMode] = (s, r) =>
                Do(() => s.User.DbEntity.PublishingOnlineStatusMode = (PublishingOnlineStatusMode)Read<GenericEnumRequest<PublishingOnlineStatusMode>>(r).Code);
            _masterHandlers[(byte)OperationCode.SetPushToken] = (s, r) => Do(() => s.User.DbEntity.IsPushEnabled = Read<SetPushTokenRequest>(r).Enabled);
            _masterHandlers[(byte)OperationCode.Report] = (s, r) => Logged(s, "report: " + Read<ReportRequest>(r).Message);
            _masterHandlers[(byte)OperationCode.RateUs] = (s, r) => Logged(s, "rate us: " + (RateUsResultType)Read<RateUsRequest>(r).Result);
            _masterHandlers[(byte)OperationCode.SendModeratorFlagOnUserChat] = (s, r) => Flag(s, Read<SendModeratorFlagRequest>(r), FindUser);
            _masterHandlers[(byte)OperationCode.SendModeratorFlagOnUserProfile] = (s, r) => Flag(s, Read<SendModeratorFlagRequest>(r), FindUser);
            _masterHandlers[(byte)OperationCode.SendModeratorFlagOnGuildProfile] = (s, r) => Flag(s, Read<SendModeratorFlagRequest>(r), FindGuild);
            _masterHandlers[(byte)OperationCode.SetIncomingSupportMessageViewed] = (s, r) =>
            {
                var q = Read<SetIncomingSupportMessageViewed>(r);
                var message = s.User.DbEntity.IncomingSupportMessages.FirstOrDefault(m => m.Id == q.Id);
                return message == null ? Fail(-3, "No such message") : Do(() => message.WasViewed = q.Viewed);
            };
            _masterHandlers[(byte)OperationCode.TutorialSetStepOrFinish] = (s, r) =>
            {
                var q = Read<TutorialSetStepRequest>(r);
                var tutorial = s.User.DbEntity.Tutorials.FirstOrDefault(t => (int)t.TutorialType == q.TutorialType);
                if (tutorial == null)
                    return Fail(-3, "No such tutorial");
                if (q.IsTutorialFinished)
                    tutorial.IsFinished = true;
                else
                    tutorial.Step = q.Step;
                s.User.DbEntity.WereAllTutorialsPassed = s.User.DbEntity.Tutorials.All(t => t.IsFinished);
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.TutorialFirstChestSupply] = (s, r) =>
            {
                var user = s.User.DbEntity;
                if (user.Chests.Any())
                    return Fail(-3, "Already supplied");
                var chest = StaticData.GameBalance.Chest.ChestCreateFull(StaticData.ChestTypes.Values.First(), user);
                AddChest(s.User, chest);
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.SendBraredexAnalitics] = (s, r) => Logged(s, "analytics from " + Read<SendBraredexAnaliticsRequest>(r).DeviceName);
            _masterHandlers[(byte)OperationCode.SetAbilityViewed] = (s, r) =>
            {
                var ids = Read<SetAbilityViewedRequest>(r).AbilityIds;
                foreach (var ability in s.User.DbEntity.Abilities.Where(a => ids.Contains(a.AbilityId ?? 0)))
                    ability.IsViewed = true;
                return Ok();
            };

            _masterHandlers[(byte)OperationCode.SetFacebook] = (s, r) =>
            {
                var q = Read<SetFacebookRequest>(r);
                var user = s.User.DbEntity;
                user.FacebookId = q.FacebookId;
                if (user.FacebookIdVerified != q.FacebookId)
                    user.FacebookIdVerified = null;
                if (q.FacebookId != null && !user.FbConnectionRewardReceived)
                {
                    user.FbConnectionRewardReceived = true;
                    user.ChangeGold(StaticData.FacebookConnectionGoldBonus);
                    StaticData.GameBalance.Vip.AddVipBalancePoints(user, StaticData.VipFacebookLoginPointsBonus, Now);
                    if (StaticData.GameBalance.Vip.GetVipRank(user, Now).Nr < 1 && StaticData.VipRanks.ContainsKey(1))
                        StaticData.GameBalance.Vip.SetVipRank(user, StaticData.VipRanks[1], Now);
                }
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.VerifyFacebook] = (s, r) =>
            {
                var user = s.User.DbEntity;
                if (user.FacebookId == null || SignedInAs(Read<VerifyFacebookRequest>(r).FacebookToken) != user.FacebookId.ToString())
                    return Fail((short)SetAuthenticationFactorResponse.Error, "Facebook token not confirmed");
                user.FacebookIdVerified = user.FacebookId;
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.SyncFriendsFacebook] = (s, r) =>
                Fail(SignedInAs(Read<SyncFriendsFacebookRequest>(r).FacebookToken) == s.User.DbEntity.FacebookId.ToString()
                    ? (short)SyncFriendsFacebookRequest.ResponseType.Ok : (short)SyncFriendsFacebookRequest.ResponseType.TokenProblem);
            _masterHandlers[(byte)OperationCode.SetGameCenter] = (s, r) =>
            {
                var q = Read<SetGameCenterRequest>(r);
                if (q.GameCenterId != null && Users().Any(u => u.GameCenterId == q.GameCenterId && u != s.User.DbEntity))
                {
                    if (q.ArgsIfAllowUnlinking == null || SignedInAs(q.ArgsIfAllowUnlinking.Signature) != q.GameCenterId)
                        return Fail((short)SetAuthenticationFactorResponse.AlreadyExists);
                    foreach (var other in Users().Where(u => u.GameCenterId == q.GameCenterId))
                        other.GameCenterId = null;
                }
                s.User.DbEntity.GameCenterId = q.GameCenterId;
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.SetGooglePlayService] = (s, r) =>
            {
                var q = Read<SetGooglePlayServiceRequest>(r);
                var androidId = q.IdToken == null ? null : SignedInAs(q.IdToken);
                var response = SetAuthenticationFactorResponse.Ok;
                if (q.IdToken != null && androidId == null)
                    response = SetAuthenticationFactorResponse.Error;
                else if (androidId != null && !q.AllowUnlinkingExisting && Users().Any(u => u.AndroidUserId == androidId && u != s.User.DbEntity))
                    response = SetAuthenticationFactorResponse.AlreadyExists;
                else
                    s.User.DbEntity.AndroidUserId = androidId;
                return Ok(new SetGooglePlayServiceResponse { ResponseCode = (short)response, AndroidUserId = s.User.DbEntity.AndroidUserId });
            };
            _masterHandlers[(byte)OperationCode.ProcessFacebookInvite] = (s, r) =>
            {
                var user = s.User.DbEntity;
                if (user.FacebookId == null)
                    return Fail(-3, "Facebook is not connected");
                user.FacebookInvites.Add(new UserFacebookInvite { To = long.Parse(Read<ProcessFacebookInviteRequest>(r).InvitedUserId) });
                user.ChangeGold(StaticData.FacebookInviteGoldBonus);
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.GetFbLikeReward] = (s, r) =>
            {
                var user = s.User.DbEntity;
                if (user.FbLikeBonusReceived || SignedInAs(Read<GetFbLikeRewardRequest>(r).UserFbToken) == null)
                    return Fail(-3, "No like reward");
                user.FbLikeBonusReceived = true;
                user.ChangeGold(StaticData.FacebookLikePageGoldReward);
                return Ok();
            };

            _masterHandlers[(byte)OperationCode.SelectCharacter] = (s, r) =>
            {
                var character = s.User.TryGetCharacterByUniqueId(Read<SelectCharacterRequest>(r).UserCharacterId);
                return character == null ? Fail(-3, "No such character") : Do(() => s.User.DbEntity.SelectedCharacter = character);
            };
            _masterHandlers[(byte)OperationCode.SelectItem] = (s, r) =>
            {
                var q = Read<SelectItemRequest>(r);
                var character = s.User.TryGetCharacterByUniqueId(q.UserCharacterId);
                var item = s.User.TryGetUserItemByUniqueId(q.UserItemId);
                if (character != null && item != null && StaticData.Items[item.ItemInfoId].Class.Id == character.PublicInfo.ClassId)
                {
                    if (Math.Abs(StaticData.Items[item.ItemInfoId].FireRate) < float.Epsilon)
                        character.CurrentArmorItem = item;
                    else
                        character.CurrentWeaponItem = item;
                }
                return null;
            };
            _masterHandlers[(byte)OperationCode.SelectAbilities] = (s, r) =>
            {
                var q = Read<SelectOrDoubleAbilitiesRequest>(r);
                UserAbility ability;
                Character character;
                List<string> errors;
                if (!q.Check(s.User, IsMatching(s), StaticData, Now, out ability, out character, out errors))
                    return Fail(-3, string.Join("; ", errors));
                ability.IsSelected = q.Set;
                ability.ClientSortToken = q.SelectSetClientSortToken;
                ability.EquippedAtLeastOnce |= q.Set;
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.SlotSwapAbilities] = (s, r) =>
            {
                var q = Read<SlotSwapAbilitiesRequest>(r);
                var a = s.User.TryGetAbilityByInfo(q.AbilityInfoIdA);
                var b = s.User.TryGetAbilityByInfo(q.AbilityInfoIdB);
                if (a == null || b == null)
                    return Fail(-3, "No such ability");
                SlotSwapAbilitiesRequest.PerformSwap(a, b);
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.FinishUpgrade] = (s, r) =>
            {
                var item = s.User.TryGetUserItemByUniqueId(Read<FinishUpgradeRequest>(r).UserItemId);
                if (item != null && item.UpgradeEndAt != null && (item.IsUpgradeQuickDeliveryDone || item.UpgradeEndAt <= Now))
                    DeliverUpgrade(s.User, item);
                return null;
            };
            _masterHandlers[(byte)OperationCode.FuseRefillPotions] = (s, r) =>
            {
                var user = s.User.DbEntity;
                if (user.IsFuseRefillUsed)
                    return Fail(-3, "Already used");
                user.IsFuseRefillUsed = true;
                user.SetPotions(user.GetPotionsPrecise(Now) + Read<FuseRefillPotionsRequest>(r).RefillCount, Now);
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.VideoRewardRefill] = (s, r) =>
            {
                var user = s.User.DbEntity;
                if (!user.CheckCanCountRewardedVideo(Now))
                    return Fail(-3, "Not available now");
                user.SetRewardedVideoViewed(Now);
                user.SetPotions(user.GetMaxPotions(Now), Now);
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.VideoRewardAbilityBoost] = (s, r) =>
            {
                var user = s.User.DbEntity;
                var ability = s.User.TryGetAbilityByInfo(Read<VideoRewardAbilityBoostRequest>(r).AbilityInfoId);
                if (ability == null || !user.CheckCanCountRewardedVideo(Now))
                    return Fail(-3, "Not available now");
                user.SetRewardedVideoViewed(Now);
                ability.HasRewardedVideoFreeBoost = true;
                return Ok();
            };

            _masterHandlers[(byte)OperationCode.GetDailyBonus] = CollectDailyBonus;
            _masterHandlers[(byte)OperationCode.ClaimPotBonus] = (s, r) =>
            {
                var user = s.User.DbEntity;
                var taken = user.PotBonusCollectibleCoins;
                if (taken <= 0)
                    return Fail(-3, "Nothing to collect");
                user.ChangeCoins(taken, false);
                user.PotBonusCollectibleCoins = 0;
                user.PotBonusDecreasedCounter = 0;
                user.PotBonusLatestTakeCoins = taken;
                user.PotBonusLastTakeAt = Now;
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.CollectComeBackBonus] = (s, r) =>
            {
                var user = s.User.DbEntity;
                if (!user.HasComeBackBonus)
                    return Fail(-3, "No come back bonus");
                user.HasComeBackBonus = false;
                user.ChangeCoins(user.ComebackBonusCoins, false);
                user.ChangeGold(user.ComebackBonusGold);
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.CancelDiscount] = (s, r) => null;

            _masterHandlers[(byte)OperationCode.GetClientStorage] = (s, r) =>
            {
                var storage = Storage(s);
                return Ok(new GetClientStorageResponse { Pairs = Read<ClientStorageRequest>(r).Keys.Where(storage.ContainsKey).ToDictionary(k => k, k => storage[k]) });
            };
            _masterHandlers[(byte)OperationCode.SetClientStorage] = (s, r) =>
            {
                foreach (var pair in Read<SetClientStorageRequest>(r).Pairs)
                    Storage(s)[pair.Key] = pair.Value;
                return Ok();
            };
            _masterHandlers[(byte)OperationCode.DeleteClientStorage] = (s, r) =>
            {
                foreach (var key in Read<ClientStorageRequest>(r).Keys)
                    Storage(s).Remove(key);
                return Ok();
            };

            _masterHandlers[(byte)OperationCode.AdminReloadStaticData] = (s, r) => Admin(s, () => s.Send((byte)EventCode.UserData, new UserDataEvent { SerializedUser = ProtocolTypesInitializer.Serialize(s.User) }));
            _masterHandlers[(byte)OperationCode.AdminRestartTournament] = (s, r) => Admin(s, RestartTournament);
            _masterHandlers[(byte)OperationCode.AdminSetShutdownTimer] = (s, r) => Admin(s, () =>
            {
                var q = Read<AdminSetShutdownTimerRequest>(r);
                var at = q.Timer < 0 ? (DateTime?)null : Now.AddSeconds(q.Timer);
                foreach (var online in _online.Keys.ToArray())
                    Push(online, (byte)EventCode.ShutdownTimerUpdated, new ShutdownTimerUpdatedEvent { ServerUtcTime = at });
            });
        }

        /// <summary>
        /// Ends the tournament: the users get the rewards of their places (static data), then a new one starts.
        /// </summary>
        private void RestartTournament()
        {
            var ended = new TournamentState { Id = _tournament.Id, StartedAt = _tournament.StartedAt, TournamentClassId = _tournament.TournamentClassId };
            var position = 0;
            foreach (var user in _users.Values.Where(u => u.DbEntity.TournamentXP > 0).OrderByDescending(u => u.DbEntity.TournamentXP).ToArray())
            {
                var rewards = new UserTournamentNewRewards { Id = _nextId++, Timestamp = Now, Tournament = ended, GlobalPosition = ++position, GlobalReward = StaticData.GetTournamentGlobalReward(position) };
                user.TournamentRewards = user.TournamentRewards.Concat(new[] { rewards }).ToArray();
                user.DbEntity.TournamentXP = 0;
                PushUserData(user);
            }
            _tournament.Id++;
            _tournament.StartedAt = Now;
            foreach (var online in _online.Keys.ToArray())
                Push(online, (byte)EventCode.TournamentRestarted, new TournamentRestartedEvent { CurrentState = _tournament, PreviousStateId = ended.Id, CurrentPosition = new TournamentUserPosition { UserId = online } });
        }

        private IEnumerable<User> Users()
        {
            return _users.Values.Select(u => u.DbEntity);
        }

        private OperationResponse Top(Session s, GetUsersByRequest q, Func<User, int> by)
        {
            return Ok(new GetUsersResponse { Users = Users().Where(u => !q.MyCountry || u.Country == s.User.DbEntity.Country).OrderByDescending(by).Take(q.Count).Select(Published).ToArray() });
        }

        private static OperationResponse Do(Action action)
        {
            action();
            return Ok();
        }

        private static OperationResponse Logged(Session s, string text)
        {
            Console.WriteLine("User " + s.User.Id + " " + text);
            return Ok();
        }

        private OperationResponse Flag<T>(Session s, SendModeratorFlagRequest q, Func<int, T> find)
        {
            return find(q.Id) == null ? Fail(-3, "Nothing to flag") : Logged(s, "flags " + q.Id + " for the moderators: " + q.Message);
        }

        private static OperationResponse Admin(Session s, Action action)
        {
            if (s.User.DbEntity.AdminLevel <= 0)
                return Fail((short)ErrorCode.OperationDenied, "No rights");
            action();
            return null;
        }

        private string SignedInAs(string token)
        {
            string accountId;
            return token != null && _signIns.TryGetValue(token, out accountId) ? accountId : null;
        }

        private Dictionary<string, byte[]> Storage(Session s)
        {
            Dictionary<string, byte[]> storage;
            if (!_clientStorage.TryGetValue(s.User.Id, out storage))
                _clientStorage[s.User.Id] = storage = new Dictionary<string, byte[]>();
            return storage;
        }

        private OperationResponse InitializeClientVersion(Session s, OperationRequest r)
        {
            s.ClientVersion = Read<InitializeClientVersionRequest>(r).ClientVersion;
            return s.ClientVersion == RequiredClientVersion ? Ok() : VersionRefused();
        }

        private OperationResponse VersionRefused()
        {
            return Fail((short)ErrorCode.InvalidAuthenticationVersion, "Client version differs", new InvalidClientVersionResponse(RequiredClientVersion));
        }

        private OperationResponse Authenticate(Session s, OperationRequest r)
        {
            if (s.ClientVersion != RequiredClientVersion)
                return VersionRefused();
            UserService user;
            byte[] newToken = null;
            object mode;
            r.Parameters.TryGetValue(3, out mode);
            if ("AuthenticateLegacyRequest".Equals(mode))
            {
                var key = Read<AuthenticateLegacyRequest>(r).DeviceAuthKey;
                user = _users.Values.FirstOrDefault(u => u.DbEntity.DeviceAuthKey == key);
            }
            else if ("AuthenticateRequest".Equals(mode))
            {
                UserAuthenticationToken token;
                user = _tokens.TryGetValue(Convert.ToBase64String(Read<AuthenticateRequest>(r).AuthToken), out token) ? FindUser(token.UserId) : null;
                if (token != null)
                    token.LastUsageAt = Now;
            }
            else
            {
                var q = Read<RegisterRequest>(r);
                if (string.IsNullOrEmpty(q.Country))
                    return Fail((short)ErrorCode.InvalidAuthenticationRegistrationCountry, "No country");
                user = CreateUser(q.Country);
                newToken = IssueToken(user, q.Client);
            }
            if (user == null)
                return Fail((short)ErrorCode.InvalidAuthentication, "Unknown user");
            if (user.DbEntity.IsBannedFromGameNow(Now))
                return Fail((short)ErrorCode.Ban, "Banned", new AuthenticateBanResponse(user.DbEntity.BannedFromGameExpirationAt));

            Session previous;
            if (_online.TryGetValue(user.Id, out previous) && previous != s && !previous.IsGame)
                previous.Peer.Dispose();
            s.User = user;
            _online[user.Id] = s;
            ComeBack(user.DbEntity);
            user.DbEntity.LastLoginAt = Now;
            var response = Ok(new AuthenticateResponse
            {
                SerializedUser = ProtocolTypesInitializer.Serialize(user),
                SerializedStaticData = ProtocolTypesInitializer.Serialize(StaticData),
                UtcTimestamp = Now.ToBinary(),
                TournamentState = _tournament,
                TournamentPosition = new TournamentUserPosition { UserId = user.Id },
                GameServers = new[] { GameAddress },
                NewToken = newToken,
                FriendInfos = Linked(user.DbEntity, UserFriendEntryType.Friend),
                FriendsIncomingInvitesInfos = Linked(user.DbEntity, UserFriendEntryType.IncomingInvite),
                FriendsOutgoingInvitesInfos = Linked(user.DbEntity, UserFriendEntryType.OutgoingInvite),
                FriendsInvitedEventsUsers = new User.PublishedInfo[0],
                FriendOutogingBanInfos = Linked(user.DbEntity, UserFriendEntryType.OutgoingBan),
                StoreDynamicData = new StoreDynamicData { DynamicData = StoreOffers(), UserAccountings = new StoreUserAccounting[0] },
            });
            s.Peer.Send(new OperationResponse { OperationCode = r.OperationCode, Parameters = response.Parameters }, s.Peer.IsEncryptionAvailable);
            FriendStatusChanged(user.DbEntity, (byte)EventCode.FriendOnline);
            var lobby = LobbyOf(user.Id);
            if (lobby != null && true.Equals(r.Parameters[196])) // AutoLeaveLobby
                LeaveLobby(user.Id);
            else if (lobby != null)
                EnterLobby(lobby, user.Id);
            List<MatchResults> results;
            if (_pendingResults.TryGetValue(user.Id, out results))
            {
                _pendingResults.Remove(user.Id);
                foreach (var result in results)
                {
                    // the purse takes the match's gains now, as the client does on this event
                    user.DbEntity.ChangeCoins(result.CoinsGained);
                    user.DbEntity.ChangeGold(result.GoldGained - result.GoldUsed);
                    s.Send((byte)EventCode.MatchResults, new MatchResultsEvent { Results = result });
                }
            }
            return null;
        }

        private void GoOffline(UserService user)
        {
            _online.Remove(user.Id);
            // a user on its way to a match keeps its lobby
            if (!_matches.Any(m => m.AuthCodes.ContainsValue(user.Id)))
                LeaveLobby(user.Id);
            FriendStatusChanged(user.DbEntity, (byte)EventCode.FriendOffline);
        }

        private byte[] IssueToken(UserService user, string client)
        {
            var token = DeviceAuthKeyHelper.GenerateNew(user.Id);
            var entity = new UserAuthenticationToken { Id = _nextId++, UserId = user.Id, CreatedAt = Now, LastUsageAt = Now, Client = client };
            _tokens[Convert.ToBase64String(token)] = entity;
            user.DbEntity.AuthenticationTokens.Add(entity);
            return token;
        }

        private OperationResponse RestoreAuthKey(Session s, OperationRequest r)
        {
            if (s.ClientVersion != RequiredClientVersion)
                return VersionRefused();
            User user;
            string client;
            switch ((OperationCode)r.OperationCode)
            {
                case OperationCode.RestoreAuthKeyByFacebook:
                    var fb = Read<RestoreAuthKeyByFacebookRequest>(r);
                    client = fb.Client;
                    user = SignedInAs(fb.FacebookToken) == fb.FacebookId.ToString() ? Users().FirstOrDefault(u => u.FacebookId == fb.FacebookId) : null;
                    break;
                case OperationCode.RestoreAuthKeyByGameCenter:
                    var gc = Read<RestoreAuthKeyByGameCenterRequest>(r);
                    client = gc.Client;
                    user = SignedInAs(gc.AuthArgs.Signature) == gc.AuthArgs.PlayerId ? Users().FirstOrDefault(u => u.GameCenterId == gc.AuthArgs.PlayerId) : null;
                    break;
                default:
                    var google = Read<RestoreAuthKeyByGooglePlayServiceRequest>(r);
                    client = google.Client;
                    var androidId = SignedInAs(google.IdToken);
                    user = androidId == null ? null : Users().FirstOrDefault(u => u.AndroidUserId == androidId);
                    break;
            }
            if (user == null)
                return Fail((short)ErrorCode.InvalidAuthentication, "No account is linked to that sign-in");
            var service = FindUser(user.Id);
            return Ok(new RestoreAuthKeyResponse(IssueToken(service, client), Published(user), user.Level));
        }

        private UserService CreateUser(string country)
        {
            var user = new User
            {
                Id = _nextId++,
                Country = country,
                RegistrationDate = Now,
                HasFreeNicknameChange = true,
                LastDailyLogin = Now,
                LastLoginAt = Now,
            };
            if (AdminUsers.Contains(user.Id))
                user.AdminLevel = 1;
            DateTime? until;
            user.BannedFromGame = BannedUsers.TryGetValue(user.Id, out until);
            user.BannedFromGameExpirationAt = until;
            user.Nickname = "Knight" + user.Id;
            user.DeviceAuthKey = Convert.ToBase64String(DeviceAuthKeyHelper.GenerateNew(user.Id));
            var service = new UserService(user);
            _users[user.Id] = service;
            service.Challenges = StaticData.Challenges.Values.Take(StaticData.ChallengesPerUserAtOnce)
                .Select(c => new UserChallengeData { UserChallenge = new UserChallenge { Id = _nextId++, Challenge = c.DbEntity, StartAt = Now }, ChallengeSettings = c }).ToArray();
            user.Configure(StaticData);
            user.ChangeCoins(NewUser.Coins, false);
            user.ChangeGold(NewUser.Gold);
            foreach (var classId in NewUser.Classes)
                AddCharacter(user, StaticData.Classes[classId]);
            user.SelectedCharacter = user.Characters.First();
            foreach (TutorialType type in Enum.GetValues(typeof(TutorialType)))
                user.Tutorials.Add(new UserTutorial { Id = _nextId++, TutorialType = type });
            foreach (var smart in StaticData.SmartChallenges.Values)
                user.SmartChallenges.Add(new UserSmartChallenge(user, smart.DbEntity, (int)smart.DbEntity.RewardBaseValue, null) { Id = _nextId++ });
            user.SmartChallengesWereSetAtTime = Now;
            user.SmartChallengeRestartWasViewed = true;
            StaticData.GameBalance.Vip.SetVipRank(user, StaticData.VipRanks[0], Now);
            user.SetPotions(user.GetMaxPotions(Now), Now);
            Console.WriteLine("User " + user.Id + " registered");
            return service;
        }

        /// <summary>
        /// Gives the user a character of the class with the class's items (the first of each type in use) and abilities.
        /// </summary>
        private Character AddCharacter(User user, CharacterClass characterClass)
        {
            var character = new Character { Id = _nextId++, PublicInfo = new CharacterPublicInfoHolder(user, characterClass.Id) };
            user.Characters.Add(character);
            foreach (var item in StaticData.GetClassItems(characterClass).Where(i => i.CoinsPrice == 0))
            {
                var userItem = new UserItem(item) { Id = _nextId++ };
                user.Items.Add(userItem);
                if (Math.Abs(item.FireRate) < float.Epsilon)
                    character.CurrentArmorItem = userItem;
                else
                    character.CurrentWeaponItem = userItem;
            }
            foreach (var ability in StaticData.Abilities.Values.Where(a => a.DbEntity.Class.Id == characterClass.Id))
                user.Abilities.Add(new UserAbility(ability.DbEntity) { Id = _nextId++ });
            character.Configure(StaticData, user);
            character.PublicInfo.CurrentStock = StaticData.GameBalance.Player.Class(characterClass).GetCharacterCurrentStock(user, character, Now).CloneAndMakeRef();
            return character;
        }

        private OperationResponse CollectDailyBonus(Session s, OperationRequest r)
        {
            var user = s.User.DbEntity;
            if (user.LastDailyBonusDay > 0 && user.LastDailyLogin.Date >= Now.Date || StaticData.DailyBonuses.Length == 0)
                return Fail(-3, "Daily bonus already collected");
            var day = user.LastDailyBonusDay % (StaticData.DailyBonuses.Length - 1) + 1;
            var bonus = StaticData.DailyBonuses[day];
            var level = user.Level;
            var coins = StaticData.DailyBonusCalculator.CalculateCoins(bonus.Coins, level);
            var gold = StaticData.DailyBonusCalculator.CalculateGold(bonus.Gold, level);
            var xp = StaticData.DailyBonusCalculator.CalculateXP(bonus.XP, level);
            user.ChangeCoins(coins, false);
            user.ChangeGold(gold);
            user.AddXP(xp);
            user.LastDailyBonusDay = day;
            user.LastDailyLogin = Now;
            PushUserData(s.User);
            return Ok(new CollectDailyBonusResponse
            {
                Day = day,
                RewardId = bonus.Reward?.Id ?? 0,
                CoinsGained = coins,
                GoldGained = gold,
                XPGained = xp,
                CurrentPlayerLevel = user.Level,
            });
        }

        /// <summary>
        /// A user back after more than a day away is due a comeback bonus: the balance's share of the daily bonuses of the days
        /// it was away.
        /// </summary>
        private void ComeBack(User user)
        {
            var days = (Now.Date - user.LastLoginAt.Date).Days;
            if (days < 2 || StaticData.DailyBonuses.Length < 2)
                return;
            var missed = Enumerable.Range(user.LastDailyBonusDay, days).Select(d => StaticData.DailyBonuses[d % (StaticData.DailyBonuses.Length - 1) + 1]).ToArray();
            user.HasComeBackBonus = true;
            user.ComebackBonusCoins = StaticData.DailyBonusCalculator.CalculateComeBackBonus(missed.Sum(b => b.Coins), days);
            user.ComebackBonusGold = StaticData.DailyBonusCalculator.CalculateComeBackBonus(missed.Sum(b => b.Gold), days);
        }

        /// <summary>
        /// The new user's starting purse and classes (from the data file).
        /// </summary>
        public class NewUserSettings
        {
            public int Coins;
            public int Gold;
            public int[] Classes = new int[0];
        }

        public NewUserSettings NewUser { get; set; } = new NewUserSettings();
    }
}
