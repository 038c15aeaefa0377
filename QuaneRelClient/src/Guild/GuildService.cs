/*
 * Keeps the client's view of the player's guild in step with the master server and reports changes
 * as events. Request methods check for a master-server connection and send an operation. They
 * return an IOperationResult that a handler registered in ResponsesHandlingQueue fills when the
 * response arrives, and several of them update local state on success. Events pushed by the server
 * come through TryHandleEvent, which rewrites the shared state and then raises the matching
 * events; codes it does not handle go to Admin. The current guild, pending join request, guild id
 * and promotion level are stored on the user's DbEntity, while members and received invites are
 * cached here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ExitGames.Client.Photon;
using QuaneRel.Client.Serialization;
using QuaneRel.Client.Tournaments;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Events.Master;
using QuaneRel.Operations.Master;
using QuaneRel.Shared;
using DbEntity = QuaneRel.Db.Model.Entities;

namespace QuaneRel.Client.Guild
{
	public class GuildService : IPhotonEventsHandler
	{
		// ReSharper disable InconsistentNaming

		public event Action<DbEntity.User.PublishedInfo> OnMemberEntered;

		/// <summary>
		/// Payload of OnMemberLeaved. WasKicked is true only for a GuildUserKicked event. Members
		/// found missing when GuildInternalData is compared with the old list are always reported
		/// with false.
		/// </summary>
		public class MemberLeavedArgs : EventArgs
		{
			public DbEntity.User.PublishedInfo User { get; }
			public bool WasKicked { get; }

			public MemberLeavedArgs(DbEntity.User.PublishedInfo user, bool wasKicked)
			{
				User = user;
				WasKicked = wasKicked;
			}
		}

		public event EventHandler<MemberLeavedArgs> OnMemberLeaved;

		public event Action<DbEntity.Guild.PublishedInfo> OnEnteredGuild;
		public event Action<DbEntity.Guild.PublishedInfo> OnLeavedGuild;
		public event Action<DbEntity.Guild.PublishedInfo> OnInviteReceived;
		public event Action<DbEntity.Guild.PublishedInfo> OnInviteCancelled;
		public event Action<DbEntity.Guild.PublishedInfo> OnJoinRequestAccepted;
		public event Action<DbEntity.Guild.PublishedInfo> OnJoinRequestRejected;
		public event Action<DbEntity.Guild.PublishedInfo> OnKickedFromGuild;
		public event Action<GuildInternalDataEvent> OnGuildDataReinitialized;
		public event Action<DbEntity.Guild.PublishedInfo> OnSignatureChanged;
		public event Action<DbEntity.Guild.PublishedInfo> OnBadgeChanged;

		public event TypedEventHandler<GuildService, GuildPromotion.Level> OnPromotionLevelChanged;

		/// <summary>
		/// Cached member list. Each GuildInternalData event replaces it wholesale, leave and kick
		/// events trim it, and Leave, Reset and GuildYouKicked clear it.
		/// </summary>
		internal readonly List<DbEntity.User.PublishedInfo> _members = new List<DbEntity.User.PublishedInfo>();

		private readonly QuaneRelClient _client;

		/// <summary>
		/// Backing store for _guildInvites. Null means the set has not yet been built from the user
		/// entity, and Reset sets it back to null so the next read rebuilds it.
		/// </summary>
		private HashSet<DbEntity.Guild.PublishedInfo> _guildInvitesValue;
		private readonly ReadOnlyCollection<DbEntity.User.PublishedInfo> _membersRO;
		// ReSharper restore InconsistentNaming

		public QuaneRelClient Client
		{
			get
			{
				return _client;
			}
		}

		/// <summary>
		/// Both arguments are required. The constructor subscribes to tournament restarts so the
		/// guild's league stays current, and to its own OnEnteredGuild so first-join reward
		/// eligibility gets recorded.
		/// </summary>
		internal GuildService(QuaneRelClient client, TournamentService tournamentService)
		{
			if (client == null)
				throw new ArgumentNullException("client");
			if (tournamentService == null)
				throw new ArgumentNullException("tournamentService");

			_client = client;
			// Wraps _members itself, not a copy, so later changes to _members show through Members
			// without rebuilding the wrapper.
			_membersRO = new ReadOnlyCollection<DbEntity.User.PublishedInfo>(_members);
			Admin = new GuildAdminService(client, this);

			tournamentService.OnTournamentRestarted += TournamentService_OnTournamentRestarted;

			OnEnteredGuild += GuildService_OnEnteredGuild;
		}

		/// <summary>
		/// Если TRUE - можно выполнять запрос на получение награды за первый вход
		/// </summary>
		public bool CanCollectFirstJoinReward
		{
			get
			{
				// True once eligibility has been recorded by GuildService_OnEnteredGuild and
				// RetrieveFirstJoinReward has not yet succeeded.
				return _client.User.DbEntity.GuildFirstJoinRewarded && !_client.User.DbEntity.GuildFirstJoinRewardReceived;
			}
		}

		private void GuildService_OnEnteredGuild(DbEntity.Guild.PublishedInfo obj)
		{
			// Eligibility is granted only for a valid guild whose AdminId is not the player's own
			// id. Nothing in this class clears the flag once it is set.
			if (!_client.User.DbEntity.GuildFirstJoinRewarded && obj.IsValid && obj.AdminId != _client.User.DbEntity.Id)
			{
				_client.User.DbEntity.GuildFirstJoinRewarded = true;
			}
		}

		/// <summary>
		/// The guild is copied into a local, changed and assigned back through the setter, so the
		/// new league is stored on the user entity.
		/// </summary>
		private void TournamentService_OnTournamentRestarted(TournamentService sender, TournamentService.TournamentRestartedEventArgs args)
		{
			var g = Guild;
			if (g.IsValid)
			{
				var lastReward = args.Rewards.LastOrDefault();
				// Only the last reward entry counts. With no rewards, or when that entry's
				// GuildNewLeague is null, the current league is kept.
				g.League = lastReward?.GuildNewLeague ?? g.League;
				Guild = g;
			}
		}

		/// <summary>
		/// The private setter writes straight to the user entity, so membership changes only
		/// through this class's handlers and request callbacks.
		/// </summary>
		public DbEntity.Guild.PublishedInfo Guild
		{
			get
			{
				return _client.User.DbEntity.GuildPublishedInfo;
			}
			private set
			{
				_client.User.DbEntity.GuildPublishedInfo = value;
			}
		}

		public DbEntity.Guild.PublishedInfo GuildJoinRequested
		{
			get
			{
				return _client.User.DbEntity.GuildRequestedPublishedInfo;
			}
			private set
			{
				_client.User.DbEntity.GuildRequestedPublishedInfo = value;
			}
		}

		/// <summary>
		/// Текущее состояние боя
		/// </summary>
		public Events.Master.GuildBattleDataEvent.BattleState? BattleState { get; private set; }

		/// <summary>
		/// Поле используется только для инициализации данных с сервера, для обращения используйте GuildInvites
		/// </summary>
		private HashSet<DbEntity.Guild.PublishedInfo> _guildInvites
		{
			get
			{
				// Built lazily on first read from each stored invite's GuildPublishedInfo.Value.
				// After that the set changes alongside the entity's invite list, not from it.
				return _guildInvitesValue ?? (_guildInvitesValue =
					new HashSet<DbEntity.Guild.PublishedInfo>(_client.User.DbEntity.GuildInvites.Select(inv => inv.GuildPublishedInfo.Value)));
			}
		}

		public DbEntity.Guild.PublishedInfo[] GuildInvites
		{
			get
			{
				// Returns a new array on each call, so callers cannot change the internal set
				// through it.
				return _guildInvites.ToArray();
			}
		}

        public string BadgeData
        {
            get
            {
                // Non-empty custom data wins. Otherwise the preset's data is looked up in static
                // data by preset id, and the result is null when neither is set. An empty custom
                // string counts as unset.
                if (string.IsNullOrEmpty(Guild.BadgeCustomData))
                {
                    if (!Guild.GuildBadgePresetInfoId.HasValue)
                        return null;
                    return _client.StaticData.GuildBadgePresets[Guild.GuildBadgePresetInfoId.Value].Data;
                }
                else
                    return Guild.BadgeCustomData;
            }
        }

		public bool InGuild { get { return Guild.IsValid; } }

		/// <summary>
		/// If the operation cannot be sent, an already-completed false result is returned.
		/// Otherwise the result stays pending until the response handler sets it, and only
		/// ReturnCode 0 counts as success.
		/// </summary>
		public IOperationResult<bool> BattleCheckIn()
		{
			if (_client.Server != QuaneRelClient.ServerConnection.MasterServer)
				throw new InvalidOperationException("Not connected to master server");

			if (!_client.OpCustom(OperationCode.GuildBattleCheckIn, true, false))
				return new OperationResult<bool>(false);

			var result = new OperationResult<bool>();
			_client.ResponsesHandlingQueue[OperationCode.GuildBattleCheckIn] += (rr) =>
			{
				result.Result = rr.ReturnCode == 0;
			};
			return result;
		}

		public event Action<Events.Master.GuildBattleDataEvent.BattleState> OnBattleStateChanged;

		/// <summary>
		/// Событие срабатывающее после перезагрузки внутренней информации.
		/// Здесь не будет событий по вход и выход участников. Так же не будет событий OnEnteredGuild, OnLeavedGuild.
		/// Для отслеживания событий используйте OnGuildDataReinitialized.
		/// </summary>
		public event Action OnDataReseted;

		public GuildAdminService Admin { get; }

		public IList<DbEntity.User.PublishedInfo> Members
		{
			get
			{
				// The getter changes the list: every entry with the player's id is removed and the
				// live user entity is appended. The player therefore appears exactly once, last,
				// with current data.
				_members.RemoveWhere(m => m.Id == _client.User.DbEntity.Id);
				_members.Add(_client.User.DbEntity);
				return _membersRO;
			}
		}

		public IOperationResult<bool> RetrieveFirstJoinReward()
        {
            // A null response or a nonzero return code gives false and changes nothing. On success
            // the static first-join gold is added and the received flag is set, which makes
            // CanCollectFirstJoinReward false.
            return _client.RequestAsync(OperationCode.GuildRetrieveFirstJoinReward).Chain(x =>
            {
                if (x?.ReturnCode != 0)
                    return false;
                _client.MasterService.CurrenciesService.ChangeCurrencies(0, goldDiff: _client.StaticData.GuildFirstJoinRewardGold);
                _client.User.DbEntity.GuildFirstJoinRewardReceived = true;
                return x?.ReturnCode == 0;
            });
		}

		/// <summary>
		/// If the request cannot be sent, an already-completed empty PublishedInfo is returned. A
		/// nonzero return code also produces an empty PublishedInfo rather than an error.
		/// </summary>
		public IOperationResult<DbEntity.Guild.PublishedInfo> RetrieveGuildInfo(string guildName)
        {
			if (_client.Server != QuaneRelClient.ServerConnection.MasterServer)
				throw new InvalidOperationException("Not connected to master server");
            
		    var sendResult = _client.OpCustom(OperationCode.GuildGetInfoByName, new GuildGetInfoByNameRequest()
		    {
                Name = guildName
		    }, true, false);
			if (!sendResult)
				return new OperationResult<DbEntity.Guild.PublishedInfo>(new DbEntity.Guild.PublishedInfo());  // Если оффлайн вернуть пустую гильдию

            var result = new OperationResult<DbEntity.Guild.PublishedInfo>();
            _client.ResponsesHandlingQueue[OperationCode.GuildGetInfoByName] += (rr) =>
            {
                if (rr.ReturnCode == 0)
                {
                    GuildGetInfoByNameResponse response = DataContract.Response<GuildGetInfoByNameResponse>(rr.Parameters);
                    var info = response.GuildInfo;
                    // Configured against static data before being handed out, as with the other
                    // guild infos this class passes on.
                    info.Configure(_client.StaticData);
                    result.Result = info;
                }
                else
                    result.Result = new DbEntity.Guild.PublishedInfo();
            };
            return result;
        }
        
        /// <summary>
        /// If the request cannot be sent, an empty array is returned at once. The response handler
        /// reads Guilds from the response as is, without checking the return code or calling
        /// Configure.
        /// </summary>
        public IOperationResult<DbEntity.Guild.PublishedInfo[]> FindMatchingGuilds(string guildName)
        {
            if (_client.Server != QuaneRelClient.ServerConnection.MasterServer)
                throw new InvalidOperationException("Not connected to master server");

            var sendResult = _client.OpCustom(OperationCode.FindMatchingGuilds, new FindMatchingGuildsRequest()
            {
                GuildName = guildName
            }, true, false);
            if (!sendResult)
                return new OperationResult<DbEntity.Guild.PublishedInfo[]>(new DbEntity.Guild.PublishedInfo[0]);

            var result = new OperationResult<DbEntity.Guild.PublishedInfo[]>();
            _client.ResponsesHandlingQueue[OperationCode.FindMatchingGuilds] += (rr) =>
            {
                FindMatchingGuildsResponse response = DataContract.Response<FindMatchingGuildsResponse>(rr.Parameters);
                result.Result = response.Guilds;
            };
            return result;
        }

		/// <summary>
		/// Uses the same operation code and request type as the lookup by name, with Id set instead
		/// of Name.
		/// </summary>
		public IOperationResult<DbEntity.Guild.PublishedInfo> RetrieveGuildInfo(int guildId)
		{
			if (_client.Server != QuaneRelClient.ServerConnection.MasterServer)
				throw new InvalidOperationException("Not connected to master server");
            
		    var sendResult = _client.OpCustom(OperationCode.GuildGetInfoByName, new GuildGetInfoByNameRequest()
		    {
                Id = guildId
		    }, true, false);
			if (!sendResult)
				return new OperationResult<DbEntity.Guild.PublishedInfo>(new DbEntity.Guild.PublishedInfo());  // Если оффлайн вернуть пустую гильдию

            var result = new OperationResult<DbEntity.Guild.PublishedInfo>();
			_client.ResponsesHandlingQueue[OperationCode.GuildGetInfoByName] += (rr) =>
			{
				if (rr.ReturnCode == 0)
				{
                    GuildGetInfoByNameResponse response = DataContract.Response<GuildGetInfoByNameResponse>(rr.Parameters);
                    var info = response.GuildInfo;
					info.Configure(_client.StaticData);
					result.Result = info;
				}
				else
					result.Result = new DbEntity.Guild.PublishedInfo();
			};
			return result;
		}

		public IOperationResult<DbEntity.Guild.PublishedInfo[]> GetGuildsTop()
		{
		    // The leaderboard request and the recommendations request below both decode their
		    // reply through ReadGuildListResponse.
		    return _client.RequestAsync(OperationCode.GetGuildsByXP).Chain(ReadGuildListResponse);
		}

        public IOperationResult<DbEntity.Guild.PublishedInfo[]> GetGuildJoinRecommendations()
        {
            return _client.RequestAsync(OperationCode.GetGuildJoinRecommendations).Chain(ReadGuildListResponse);
        }

        /// <summary>
        /// Returns null, not an empty array, on a nonzero return code. Each entry is configured in
        /// a local and written back into the array before the array is returned.
        /// </summary>
        private DbEntity.Guild.PublishedInfo[] ReadGuildListResponse(OperationResponse rr)
        {
            if (rr.ReturnCode != 0) return null;
            var r = DataContract.Response<GuildListResponse>(rr.Parameters);
            for (int i = 0; i < r.Guilds.Length; i++)
            {
                var g = r.Guilds[i];
                g.Configure(_client.StaticData);
                r.Guilds[i] = g;
            }
            return r.Guilds;
        }

        /// <summary>
        /// If the request cannot be sent, an already-completed response with ResponseType.Error is
        /// returned instead of throwing.
        /// </summary>
        public IOperationResult<GuildJoinResponse> Join(string guildName)
        {
            if (_client.Server != QuaneRelClient.ServerConnection.MasterServer)
                throw new InvalidOperationException("Not connected to master server");

            var sendResult = _client.OpCustom(OperationCode.GuildJoin, new GuildJoinRequest()
		    {
                GuildName = guildName
		    }, true, false);
            if (!sendResult)
                return new OperationResult<GuildJoinResponse>(new GuildJoinResponse()
                {
                    Response = GuildJoinResponse.ResponseType.Error
                });

            // The callback receives the parsed response, which is null on a nonzero return code.
            // It applies the outcome locally, and response types other than Joined and Requested
            // change nothing.
            var result = new OperationResult<GuildJoinResponse>(rr =>
            {
                if (rr != null)
                {
                    switch (rr.Response)
                    {
                        case GuildJoinResponse.ResponseType.Joined:
                            {
                                // Joined: configure and store the guild and its id, drop the
                                // pending request, clear invites in both the set and the entity,
                                // then raise OnEnteredGuild, which can also grant first-join
                                // reward eligibility.
                                var joinedGuild = rr.Guild;
                                joinedGuild.Configure(_client.StaticData);
                                rr.Guild = joinedGuild;
                                Guild = rr.Guild;
                                _client.User.DbEntity.GuildId = rr.Guild.Id;
                                GuildJoinRequested = default(DbEntity.Guild.PublishedInfo);
                                _guildInvites.Clear();
                                _client.User.DbEntity.GuildInvites.Clear();
                                var onEnteredGuild = OnEnteredGuild;
                                if (onEnteredGuild != null) onEnteredGuild(rr.Guild);
                            }
                            break;
                        case GuildJoinResponse.ResponseType.Requested:
                            // Requested: any current guild is cleared and the configured guild is
                            // recorded as the pending join request.
                            Guild = default(DbEntity.Guild.PublishedInfo);
                            var requestedGuild = rr.Guild;
                            requestedGuild.Configure(_client.StaticData);
                            rr.Guild = requestedGuild;
                            GuildJoinRequested = rr.Guild;
                            break;
                    }
                }
            });
			_client.ResponsesHandlingQueue[OperationCode.GuildJoin] += (rr) =>
			{
				result.Result = rr.ReturnCode != 0 ? null : DataContract.Response<GuildJoinResponse>(rr.Parameters);
			};
            return result;
        }

		public IOperationResult<bool> RejectInvite(DbEntity.Guild.PublishedInfo guild)
		{
			if (_client.Server != QuaneRelClient.ServerConnection.MasterServer)
				throw new InvalidOperationException("Not connected to master server");

			var sendResult = _client.OpCustom(OperationCode.GuildRejectInvite, new GuildRejectInviteRequest()
			{
				GuildId = guild.Id
			}, true, false);
			if (!sendResult)
				return new OperationResult<bool>(false);

			// On success the invite is removed by guild id from both the cached set and the
			// entity's list, so neither of them shows it again.
			var result = new OperationResult<bool>(rr =>
			{
				if (rr)
				{
					_guildInvites.RemoveWhere(iv => iv.Id == guild.Id);
					_client.User.DbEntity.GuildInvites.RemoveWhere(iv => iv.GuildId == guild.Id);
				}
			});
			_client.ResponsesHandlingQueue[OperationCode.GuildRejectInvite] += (rr) =>
			{
				result.Result = rr.ReturnCode == 0;
			};
			return result;
		}

		public IOperationResult<bool> CancelJoinRequest()
		{
			if (_client.Server != QuaneRelClient.ServerConnection.MasterServer)
				throw new InvalidOperationException("Not connected to master server");

			var sendResult = _client.OpCustom(OperationCode.GuildCancelAskJoin, true, false);
			if (!sendResult)
				return new OperationResult<bool>(false);

			// On success only the pending join request is cleared; the current guild and invites
			// are left as they are.
			var result = new OperationResult<bool>(rr =>
			{
				if (rr)
				{
					GuildJoinRequested = default(DbEntity.Guild.PublishedInfo);
				}
			});
			_client.ResponsesHandlingQueue[OperationCode.GuildCancelAskJoin] += (rr) =>
			{
				result.Result = rr.ReturnCode == 0;
			};
			return result;
		}

		public IOperationResult<bool> Leave()
		{
			if (_client.Server != QuaneRelClient.ServerConnection.MasterServer)
				throw new InvalidOperationException("Not connected to master server");

			var sendResult = _client.OpCustom(OperationCode.GuildLeave, true, false);
			if (!sendResult)
				return new OperationResult<bool>(false);

			// On success the guild, guild id, members and admin data are cleared. The previous
			// guild is captured first so OnLeavedGuild can report it, and the event is raised only
			// if that guild was valid.
			var result = new OperationResult<bool>(rr =>
			{
				if (rr)
				{
					var prevGuild = Guild;
					Guild = default(DbEntity.Guild.PublishedInfo);
					_client.User.DbEntity.GuildId = null;
					_members.Clear();
					Admin.Reset();
					if (prevGuild.IsValid)
					{
						var onLeavedGuild = OnLeavedGuild;
						if (onLeavedGuild != null) onLeavedGuild(prevGuild);
					}
				}
			});
			_client.ResponsesHandlingQueue[OperationCode.GuildLeave] += (rr) =>
			{
				result.Result = rr.ReturnCode == 0;
			};
			return result;
		}

		/// <summary>
		/// Clears cached members, admin data and battle state, and drops the invite set so it is
		/// rebuilt from the entity. The guild and pending request stored on the entity are kept,
		/// and no membership events fire.
		/// </summary>
		internal void Reset()
		{
			_members.Clear();
			Admin.Reset();
			_guildInvitesValue = null;
			BattleState = null;

			var onDataReseted = OnDataReseted;
			if (onDataReseted != null) onDataReseted();
		}
		
		public GuildPromotion.Permissions Permissions
		{
			get
			{
				// The player's permissions follow the promotion level stored on the user entity,
				// which the GuildPromotionLevelChanged event updates.
				return GetPromotionPermissionsMask(_client.User.DbEntity.GuildPromotionLevel);
			}
		}

		public GuildPromotion.Permissions GetPromotionPermissionsMask(GuildPromotion.Level level)
		{
			return GuildPromotion.LevelToPermissionsMask[level];
		}

		/// <summary>
		/// Returns true for every code handled below; any other code is passed to Admin, whose
		/// answer is returned.
		/// </summary>
		bool IPhotonEventsHandler.TryHandleEvent(EventData photonEvent)
		{
			switch ((EventCode)photonEvent.Code)
			{
				case EventCode.GuildBattleData:
					{
						var bt = DataContract.Event<GuildBattleDataEvent>(photonEvent).State;
						// A state equal to the stored one is ignored, so OnBattleStateChanged
						// fires only on an actual change or the first state received.
						if (BattleState != null && BattleState.Value == bt) break;

						BattleState = bt;
						var p = OnBattleStateChanged;
						if (p != null) p(bt);
					}
					break;
				case EventCode.GuildPromotionLevelChanged:
					{
						var l = DataContract.Event<GuildPromotionLevelChangedEvent>(photonEvent).Level;
						// The level is stored before the event is raised, so handlers that read
						// Permissions already see the new mask.
						_client.User.DbEntity.GuildPromotionLevel = l;
						OnPromotionLevelChanged.Raise(this, l);
					}
					break;

				case EventCode.GuildInternalData:
					{
						var evt = DataContract.Event<GuildInternalDataEvent>(photonEvent);

						DbEntity.User.PublishedInfo[] joined = null, left = null;
						bool signatureChanged = false;

						// Members, requests and invites are each replaced in place, element by
						// element, with the results of ConfigureUserInfo.
						if (evt.Members != null)
							for (int i = 0; i < evt.Members.Length; i++)
								evt.Members[i] = _client.ConfigureUserInfo(evt.Members[i]);
						// An event without a member list counts as an empty one.
						evt.Members ??= new DbEntity.User.PublishedInfo[0];
						var info = evt.Info;
						info.Configure(_client.StaticData);
						evt.Info = info;
						if (evt.Requests != null)
							for (int i = 0; i < evt.Requests.Length; i++)
								evt.Requests[i] = _client.ConfigureUserInfo(evt.Requests[i]);
						if (evt.Invites != null)
							for (int i = 0; i < evt.Invites.Length; i++)
								evt.Invites[i] = _client.ConfigureUserInfo(evt.Invites[i]);

                        bool badgeChanged = false;

                        // The diff runs only when already in a guild, using the old _members and
                        // Guild before they are overwritten. For example, old ids {1,2} and new
                        // ids {2,3} give joined [3] and left [1]. On the first data after entering
                        // a guild, no member, signature or badge events fire.
                        if (InGuild)
						{
							joined = evt.Members.Except(_members, DbEntity.User.PublishedInfo.EqualityComparerById.Default).ToArray();
							left = _members.Except(evt.Members, DbEntity.User.PublishedInfo.EqualityComparerById.Default).ToArray();
							signatureChanged = evt.Info.Signature != Guild.Signature;
							badgeChanged = evt.Info.BadgeCustomData != Guild.BadgeCustomData || evt.Info.GuildBadgePresetInfoId != Guild.GuildBadgePresetInfoId;
						}
						// The new state is applied before any events are raised, so handlers see
						// the updated members and guild.
						_members.Clear();
						_members.AddRange(evt.Members);

						Guild = evt.Info;
						Admin.InitData(evt);

						// Order: OnGuildDataReinitialized, then entered members, then departed
						// members (with WasKicked false), then signature, then badge.
						OnGuildDataReinitialized?.Invoke(evt);

						if (joined != null)
						{
							foreach (var j in joined)
								OnMemberEntered?.Invoke(j);
						}
						if (left != null)
						{
							foreach (var l in left)
								OnMemberLeaved?.Invoke(this, new MemberLeavedArgs(l, false));
						}
						if (signatureChanged)
							OnSignatureChanged?.Invoke(Guild);
						if (badgeChanged)
							OnBadgeChanged?.Invoke(Guild);
					}
					break;
				case EventCode.GuildUserLeaved:
				case EventCode.GuildUserKicked:
					{
						var evt = DataContract.Event<PublicUsedDataEvent>(photonEvent);
						evt.Configure(_client.StaticData);

						var g = Guild;
						// The user is also removed from the stored guild's Members snapshot, and a
						// null snapshot is left null. OnMemberLeaved fires only if the user was in
						// _members, so a repeated event raises nothing.
						g.Members = g.Members?.Where(u => u.Id != evt.User.Id).ToArray();
						Guild = g;
						if (_members.RemoveWhere(u => u.Id == evt.User.Id) > 0)
							OnMemberLeaved?.Invoke(this, new MemberLeavedArgs(evt.User, (EventCode)photonEvent.Code == EventCode.GuildUserKicked));
					}
					break;
				case EventCode.GuildInviteReceived:
					{
						var evt = DataContract.Event<GuildPublicDataEvent>(photonEvent);
						evt.Configure(_client.StaticData);

						// Reading _guildInvites builds the set from the entity first if needed, so
						// removing the entity's stored copy afterwards leaves the new invite in
						// the set.
						_guildInvites.Add(evt.Guild);

						_client.User.DbEntity.GuildInvites.RemoveWhere(iv => iv.GuildId == evt.Guild.Id);

						OnInviteReceived?.Invoke(evt.Guild);
					}
					break;
				case EventCode.GuildInviteCancelled:
					{
						var evt = DataContract.Event<GuildPublicDataEvent>(photonEvent);
						evt.Configure(_client.StaticData);

						_guildInvites.RemoveWhere(iv => iv.Id == evt.Guild.Id);

						_client.User.DbEntity.GuildInvites.RemoveWhere(iv => iv.GuildId == evt.Guild.Id);

						OnInviteCancelled?.Invoke(evt.Guild);
					}
					break;
				case EventCode.GuildJoinRequestAccepted:
					{
						var evt = DataContract.Event<GuildPublicDataEvent>(photonEvent);
						// Every invite is discarded when the request is accepted. The configured
						// guild then becomes current and the pending request is cleared.
						_guildInvites.Clear();

						_client.User.DbEntity.GuildInvites.Clear();

						evt.Configure(_client.StaticData);

						Guild = evt.Guild;
						_client.User.DbEntity.GuildId = evt.Guild.Id;
						GuildJoinRequested = default(DbEntity.Guild.PublishedInfo);

						// OnJoinRequestAccepted is raised before OnEnteredGuild, and the second
						// event can grant first-join reward eligibility.
						OnJoinRequestAccepted?.Invoke(evt.Guild);
						OnEnteredGuild?.Invoke(evt.Guild);
					}
					break;
				case EventCode.GuildJoinRequestRejected:
					{
						var evt = DataContract.Event<GuildPublicDataEvent>(photonEvent);
						evt.Configure(_client.StaticData);

						// Only the pending request is cleared; the current guild and invites are
						// unchanged.
						GuildJoinRequested = default(DbEntity.Guild.PublishedInfo);

						OnJoinRequestRejected?.Invoke(evt.Guild);
					}
					break;
				case EventCode.GuildYouKicked:
					{
						var evt = DataContract.Event<GuildPublicDataEvent>(photonEvent);
						evt.Configure(_client.StaticData);

						// Like a successful Leave, and it also clears the pending request. Both
						// events carry the guild from the event, not the previously stored one.
						Guild = default(DbEntity.Guild.PublishedInfo);
						GuildJoinRequested = default(DbEntity.Guild.PublishedInfo);
						_client.User.DbEntity.GuildId = null;
						_members.Clear();
						Admin.Reset();

						OnKickedFromGuild?.Invoke(evt.Guild);
						OnLeavedGuild?.Invoke(evt.Guild);
					}
					break;
				default:
					return Admin.TryHandleEvent(photonEvent);
			}
			return true;
		}

		/// <summary>
		/// Nothing to do per update; all state changes are driven by events and responses.
		/// </summary>
		void IPhotonEventsHandler.HandleUpdate()
		{
			
		}

		/// <summary>
		/// Mirrors the Joined branch of Join, but the given guild is stored without calling
		/// Configure. OnEnteredGuild still runs the first-join check, which skips a guild whose
		/// AdminId is the player's id.
		/// </summary>
		internal void HandleGuildCreated(DbEntity.Guild.PublishedInfo guild)
		{
			Guild = guild;
			GuildJoinRequested = default(DbEntity.Guild.PublishedInfo);
			_guildInvites.Clear();
			_client.User.DbEntity.GuildInvites.Clear();
			_client.User.DbEntity.GuildId = guild.Id;
			
			OnEnteredGuild?.Invoke(guild);
		}

		/// <summary>
		/// Updates only the locally stored signature through a copy and write-back;
		/// OnSignatureChanged is not raised here.
		/// </summary>
		internal void HandleSignatureChanged(string signature)
		{
			var g = Guild;
			g.Signature = signature;
			Guild = g;
		}
	}
}
