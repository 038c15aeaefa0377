/*
 * Client-side layer for the master server. After an Ok authentication it deserializes the user and
 * static data, starts a background probe of game servers, and then sends requests such as daily
 * bonuses, matchmaking, purchases, profile and linked-account changes. Many request methods first
 * check that the client is on the master server in an Authenticated or Joining state. They then
 * send an operation code with a request object and return an operation result that is filled in
 * when the reply for that code arrives; on success they copy the server's change onto the local
 * user entity. Initialize must run before the sub-services are used, because it creates them and
 * registers them as master event handlers. Events pushed by the server arrive through
 * TryHandleEvent, which updates local state and raises the matching public events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Aqla.DtoHelpers;
using ExitGames.Client.Photon;
using QuaneRel.Client.Challenges;
using QuaneRel.Client.Chests;
using QuaneRel.Client.Currencies;
using QuaneRel.Client.Friends;
using QuaneRel.Client.Guild;
using QuaneRel.Client.IAPS;
using QuaneRel.Client.Ping;
using QuaneRel.Client.Purchases;
using QuaneRel.Client.Purchases.Adapters;
using QuaneRel.Client.Serialization;
using QuaneRel.Client.Store;
using QuaneRel.Client.Tournaments;
using QuaneRel.Client.LobbyMatchmaking;
using QuaneRel.Common;
using QuaneRel.Common.GameBalance;
using QuaneRel.Events.Master;
using QuaneRel.Events.Shared;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Db.Model.Services;
using QuaneRel.InGame;
using QuaneRel.Operations.Master;
using QuaneRel.Shared;

using UserZ = QuaneRel.Db.Model.Entities.User;
using User = QuaneRel.Db.Model.Entities.User;

namespace QuaneRel.Client
{
	/// <summary>
	/// Holds the state these request methods share: the nearest-server probe, the last received
	/// discount, the matching flag, the announced shutdown time, and the sub-services that
	/// Initialize creates.
	/// </summary>
	public class MasterService : IPhotonEventsHandler
	{
		/// <summary>
		/// Arguments for the user and character level-up events. TryHandleEvent passes a null
		/// Character for a user level-up and the affected character for a character level-up.
		/// </summary>
		public class LevelUpEventArgs : EventArgs
		{
			public Character Character { get; }
			public int NewLevel { get; }

			public LevelUpEventArgs(int newLevel, Character character)
			{
				Character = character;
				NewLevel = newLevel;
			}

			public override string ToString()
			{
				return $"{nameof(LevelUpEventArgs)} ({NewLevel}, character = {Character})";
			}
		}

		/// <summary>
		/// Daily bonus data pushed by the server in a DailyBonusNotify event. TryHandleEvent fills
		/// MainReward and BonusInfo from the static DailyBonuses entry for Day, with the coins and
		/// gold taken from the event.
		/// </summary>
		public class DailyBonusRewardsNotification
		{
			public Reward MainReward { get; }
			public int Day { get; }
			public int Coins { get; }
			public int Gold { get; }
			public DailyBonus BonusInfo { get; }

			public DailyBonusRewardsNotification(Reward mainReward, int day, int coins, int gold, DailyBonus bonusInfo)
			{
				BonusInfo = bonusInfo;
				MainReward = mainReward;
				Day = day;
				Coins = coins;
				Gold = gold;
			}
		}

		/// <summary>
		/// Full result of CollectDailyBonus. Each optional reward, class or ability is null when
		/// the reply carried an id of zero or less for it.
		/// </summary>
		public class DailyBonusRewards : DailyBonusRewardsNotification
		{
			public int CoinsCompensation { get; }
			public Reward ChestContent { get; }
			public CharacterClass UnlockedClass { get; }
			public CharacterClass BonusSlotsClass { get; }
			public ComplexAbilitySettings BoughtAbility { get; }
			public ComplexAbilitySettings BoostedAbility { get; }

			public DailyBonusRewards(int coinsCompensation,
				Reward mainReward, Reward chestContent, int day,
				CharacterClass unlockedClass, ComplexAbilitySettings boughtAbility,
				ComplexAbilitySettings boostedAbility, CharacterClass bonusSlotsClass,
				int coins, int gold, DailyBonus bonusInfo)
				: base(mainReward, day, coins, gold, bonusInfo)
			{
				BonusSlotsClass = bonusSlotsClass;
				BoostedAbility = boostedAbility;
				BoughtAbility = boughtAbility;
				UnlockedClass = unlockedClass;
				CoinsCompensation = coinsCompensation;
				ChestContent = chestContent;
			}

			/// <summary>
			/// Writes 0 for a missing main or chest reward, so the text is built without a null
			/// dereference.
			/// </summary>
			public override string ToString()
			{
				return $"{base.ToString()}: Reward {MainReward?.Id ?? 0}, Chest {ChestContent?.Id ?? 0}";
			}
		}

		public QuaneRelClient Client => _client;

		private readonly QuaneRelClient _client;
		/// <summary>
		/// When true, StartNearestServerCheck never starts a probe, so GetPreferredGameServers
		/// returns an empty array and the two probe status properties read false.
		/// </summary>
		private readonly bool _noNearestGameServerCheck;
		private readonly IPhotonPeerFactory _peerFactory;
		/// <summary>
		/// Background game-server probe. It stays null until the first Ok master authentication,
		/// and StartNearestServerCheck is the only place that replaces it.
		/// </summary>
		private IOperationResult<NearestServerCheck> _nearestGameServerCheck;

		/// <summary>
		/// Only stores the dependencies and subscribes to user-data updates. The sub-service
		/// properties stay null until Initialize runs.
		/// </summary>
		internal MasterService(QuaneRelClient client, bool noNearestGameServerCheck, IPhotonPeerFactory peerFactory)
		{
			if (client == null)
				throw new ArgumentNullException(nameof(client));
			if (peerFactory == null)
				throw new ArgumentNullException(nameof(peerFactory));

			_client = client;
			_noNearestGameServerCheck = noNearestGameServerCheck;
			_peerFactory = peerFactory;

			client.OnUserDataUpdated += Client_OnUserDataUpdated;
		}

		/// <summary>
		/// Runs whenever the client raises a user-data update, including after the UserData event
		/// below. If the user is banned at the current server time, the ban expiry is stored on the
		/// client before disconnecting, so the Ban cause can be shown together with its end.
		/// </summary>
		private void Client_OnUserDataUpdated()
		{
			if (Client.User.DbEntity.IsBannedFromGameNow(_client.ServerUtcNow))
			{
				Client.BanExpiration = Client.User.DbEntity.BannedFromGameExpirationAt;
				Client.DisconnectWithCause(DisconnectCause.Ban);
			}
		}

		/// <summary>
		/// GuildService is given the TournamentService instance, so the tournament service has to
		/// be created first. Registration follows creation so that no null service is registered.
		/// </summary>
		internal void Initialize()
		{
			TournamentService = new TournamentService(_client);
			GuildService = new GuildService(_client, TournamentService);
			LobbyService = new LobbyService(_client);
			MatchmakingService = new MatchmakingService(_client);
			VotingService = new VotingService(_client);
			ChallengeService = new ChallengeService(_client);
			SmartChallengeService = new SmartChallengeService(_client);
			ExternalRewardService = new ExternalRewardService(_client);
			ClientStorageService = new ClientStorageService(_client);
			FriendService = new FriendService(_client);
			ChestsService = new ChestsService(_client);
			CurrenciesService = new CurrenciesService(_client);
			StoreService = new StoreService(_client);

			// This class and every service built above except ExternalRewardService,
			// ClientStorageService and CurrenciesService are registered as master event handlers.
			_client.RegisterEventHandler(this, QuaneRelClient.RegisterHandlerType.Master);
			_client.RegisterEventHandler(TournamentService, QuaneRelClient.RegisterHandlerType.Master);
			_client.RegisterEventHandler(GuildService, QuaneRelClient.RegisterHandlerType.Master);
			_client.RegisterEventHandler(ChallengeService, QuaneRelClient.RegisterHandlerType.Master);
			_client.RegisterEventHandler(SmartChallengeService, QuaneRelClient.RegisterHandlerType.Master);
			_client.RegisterEventHandler(LobbyService, QuaneRelClient.RegisterHandlerType.Master);
			_client.RegisterEventHandler(MatchmakingService, QuaneRelClient.RegisterHandlerType.Master);
			_client.RegisterEventHandler(VotingService, QuaneRelClient.RegisterHandlerType.Master);
			_client.RegisterEventHandler(FriendService, QuaneRelClient.RegisterHandlerType.Master);
			_client.RegisterEventHandler(ChestsService, QuaneRelClient.RegisterHandlerType.Master);
			_client.RegisterEventHandler(StoreService, QuaneRelClient.RegisterHandlerType.Master);

			// Status changes are watched so that guild state and the shutdown time are cleared on
			// disconnect.
			_client.OnStatusChangedHandler += _client_OnStatusChangedHandler;
		}

		/// <summary>
		/// True while a probe has been started but has no result yet. Reads false when no probe
		/// exists.
		/// </summary>
		public bool IsWaitingNearestGameServerCheck
		{
			get { return (_nearestGameServerCheck != null) && (!_nearestGameServerCheck.HasResult); }
		}

		/// <summary>
		/// Counts as success only when the probe produced a result with at least one filtered
		/// server. A null or empty FilteredResultsTop counts as failure, the same as a missing
		/// probe.
		/// </summary>
		public bool IsNearestGameServerCheckSuccessed
		{
			get
			{
				if (_nearestGameServerCheck == null || !_nearestGameServerCheck.HasResult)
					return false;

				var result = _nearestGameServerCheck.Result;
				// The probe is filled in by a background check, so a full fence follows the
				// HasResult test to stop later field reads from seeing stale data.
				Thread.MemoryBarrier();

				if (result.FilteredResultsTop == null || result.FilteredResultsTop.Count == 0)
					return false;

				return true;
			}
		}

		/// <summary>
		/// Acts only on an Ok Authenticate reply received while ConnectedToMaster; any other
		/// response passes through without effect or error. Steps run in a fixed order: load user
		/// and static data, configure the user, start the probe, clear the discount, then notify
		/// internal subscribers.
		/// </summary>
		internal void HandleAuth(OperationResponse operationResponse)
		{
			//ignore auth response if not master server, or invalid return codes
			if (_client.State == ClientState.ConnectedToMaster && operationResponse.OperationCode == (byte) OperationCode.Authenticate &&
				operationResponse.ReturnCode == ErrorCode.Ok)
			{
				// A fresh master login means any earlier matching request is no longer pending.
				IsInMatching = false;
				var stopwatch = Stopwatch.StartNew();
				// we finally have UserData, and can work with it
				var response = DataContract.Response<AuthenticateResponse>(operationResponse.Parameters);

				// ugly similar blocks, should be eliminated by generic method
				_client.User = (UserService)ProtocolTypesInitializer.Deserialize(response.SerializedUser, _client.User, typeof(UserService));
				// The server may leave static data out of the reply, and the copy already held is
				// then kept. Only a client that has never received static data fails here, because
				// later steps and every static lookup need it.
				if (response.SerializedStaticData != null)
					_client.StaticData = (StaticDataService)ProtocolTypesInitializer.Deserialize(response.SerializedStaticData, null, typeof(StaticDataService));
				else
				{
					// if no static data and static data never was received - halt operation
					if (_client.StaticData == null)
						throw new InvalidOperationException("No static data arrived");
				}

				// Logs the timing of both deserializations before the stopwatch restarts to time
				// the steps after them.
				Console.WriteLine($"Deserializing auth took {stopwatch.ElapsedMilliseconds} ms, user bytes: {response.SerializedUser.Length}, " + $"static data bytes: {response.SerializedStaticData?.Length ?? 0}");

				stopwatch.Reset();
				stopwatch.Start();

				// Links the user entity to static data. This must follow the deserialization
				// above, because the static data may just have been replaced.
				_client.User.DbEntity.Configure(_client.StaticData);

				// Starts or keeps the game-server probe, using the server list sent in this reply.
				StartNearestServerCheck(response);

				// A discount from an earlier session is dropped; a new one can arrive later
				// through the Discount event.
				LastReceivedDiscount = null;

				Console.WriteLine($"Items: {_client.StaticData.Items.Count}, Classes: {_client.StaticData.Classes.Count}");

				// Internal subscribers receive the typed reply after user and static data are
				// fully in place.
				OnProcessingMasterAuthenticateResponse.Raise(_client, response);

				Console.WriteLine($"After-deserialization auth-things took {stopwatch.ElapsedMilliseconds} ms");
			}
		}


		/// <summary>
		/// Starts a new probe only when none exists or the last one finished with an empty filtered
		/// list; a running probe, or one that found servers, is kept. Example: the first login has
		/// no probe, so one starts; a relogin after a probe found two servers keeps that probe; a
		/// relogin after a probe found zero servers starts a new one.
		/// </summary>
		private void StartNearestServerCheck(AuthenticateResponse authResponse)
		{
			if (!_noNearestGameServerCheck)
			{
				bool restartCheck = _nearestGameServerCheck == null;
				if (!restartCheck && _nearestGameServerCheck.HasResult)
				{
					var check = _nearestGameServerCheck.Result;
					Thread.MemoryBarrier();
					if (check != null)
					{
						var filteredResults = _nearestGameServerCheck.Result.FilteredResultsTop;
						// A finished probe with a null filtered list is logged and is not
						// restarted.
						if (filteredResults == null)
							Console.WriteLine("NearestServerCheck has result but no FR");
						if (filteredResults != null && filteredResults.Count == 0)
							restartCheck = true;
					}
				}

				if (restartCheck)
				{
					_nearestGameServerCheck = NearestServerCheck.RunBackgroundCheck(authResponse.GameServers, _peerFactory);
				}
			}
		}

		/// <summary>
		/// On disconnect, guild state and the announced shutdown time are cleared. Other status
		/// codes are ignored.
		/// </summary>
		private void _client_OnStatusChangedHandler(object sender, ValueChangedEventArgs<StatusCode> arg)
		{
			if (arg.Value == StatusCode.Disconnect)
			{
				GuildService.Reset();
				ShutdownServerTime = null;
			}
		}

		public event Action<MatchResults> OnMatchResultsReceived;
		public event Action<DailyBonusRewardsNotification> OnDailyBonusNotify;
		public event Action OnDailyBonusCycleStarted;
		public event Action<DiscountEvent> OnDiscountAvailable;
		/// <summary>
		/// Returns the stored discount only while authenticated on the master server and reads null
		/// anywhere else. LastReceivedDiscount keeps its value in the meantime, so the discount
		/// shows up again after returning to the master server.
		/// </summary>
		public DiscountEvent CurrentDiscount => _client.State == ClientState.Authenticated
			&& _client.Server == QuaneRelClient.ServerConnection.MasterServer
				? LastReceivedDiscount
				: null;
		/// <summary>
		/// Set by the Discount event. Cleared by a new master authentication or by CancelDiscount.
		/// </summary>
		internal DiscountEvent LastReceivedDiscount;

		public event Action<UserItem> OnUpgradeFinished;
		public event Action<int> OnUserXPChanged;
		public event Action<int[]> OnAbilityCardAdded;
		public event EventHandler<LevelUpEventArgs> OnUserLevelUp;
		public event EventHandler<LevelUpEventArgs> OnCharacterLevelUp;
		public event Action<int> OnCharacterXPChanged;
		public event Action OnRateUs;

		public LobbyService LobbyService { get; private set; }
		public MatchmakingService MatchmakingService { get; private set; }
		public VotingService VotingService { get; private set; }
		public FriendService FriendService { get; private set; }

		public GuildService GuildService { get; private set; }
		public TournamentService TournamentService { get; private set; }

		public ChallengeService ChallengeService { get; private set; }
		public SmartChallengeService SmartChallengeService { get; private set; }

		public ExternalRewardService ExternalRewardService { get; private set; }

		public ClientStorageService ClientStorageService { get; private set; }

		public ChestsService ChestsService { get; private set; }
		public CurrenciesService CurrenciesService { get; private set; }
		public StoreService StoreService { get; private set; }

		///<summary>
		/// Начиная с какого-то валидного состояния.
		/// </summary>
		public bool CanPurchase => _client.User != null && (_client.State == ClientState.Authenticated || _client.State == ClientState.Joined);

		/// <summary>
		/// Removes the local token with this id only after an Ok reply; otherwise the result is
		/// false and the local tokens are unchanged. Unlike the methods that call
		/// ThrowIfNotConnectedToMaster, this one sends without a connection check.
		/// </summary>
		public IOperationResult<bool> DeleteAuthToken(int id)
		{
			return _client.RequestAsync(OperationCode.DeleteAuthToken, new DeleteAuthTokenRequest(id), false)
				.Chain(rr =>
				{
					if (rr.ReturnCode == ErrorCode.Ok)
					{
						_client.User.DbEntity.AuthenticationTokens.RemoveWhere(x => x.Id == id);
						return true;
					}

					return false;
				});
		}

		/// <summary>
		/// Sends GetDailyBonus and builds DailyBonusRewards from the ids in the reply by looking
		/// each one up in static data. The result is null when the send fails or the reply is not
		/// Ok.
		/// </summary>
		public IOperationResult<DailyBonusRewards> CollectDailyBonus()
		{
			ThrowIfNotConnectedToMaster();

			OperationResult<DailyBonusRewards> r = new OperationResult<DailyBonusRewards>();

			if (_client.OpCustom(OperationCode.GetDailyBonus, true))
			{
				_client.ResponsesHandlingQueue[OperationCode.GetDailyBonus] += rr =>
				{
					if (rr.ReturnCode == ErrorCode.Ok)
					{
						var response = DataContract.Response<CollectDailyBonusResponse>(rr.Parameters);

						// Each id above zero is resolved to its static entry, and zero or less
						// means none. Example: RewardId 12 with ChestRewardId 0 gives a main
						// reward and a null chest. BonusInfo is the static DailyBonuses entry for
						// the reply's Day.
						r.Result = new DailyBonusRewards(response.CoinsCompensation,
							response.RewardId > 0 ? _client.StaticData.Rewards[response.RewardId] : null,
							response.ChestRewardId > 0 ? _client.StaticData.Rewards[response.ChestRewardId] : null,
							response.Day,
							response.UnlockedCharacterClassId > 0 ? _client.StaticData.Classes[response.UnlockedCharacterClassId] : null,
							response.AddedAbilityBonusUsagesStaticId > 0 ? _client.StaticData.Abilities[response.AddedAbilityBonusUsagesStaticId] : null,
							response.AddedAbilityBoostStaticId > 0 ? _client.StaticData.Abilities[response.AddedAbilityBoostStaticId] : null,
							response.BonusSlotsClassId > 0 ? _client.StaticData.Classes[response.BonusSlotsClassId] : null,
							response.CoinsGained,
							response.GoldGained,
							_client.StaticData.DailyBonuses[response.Day]
						);
					}
					else
						r.Result = null;
				};
			}
			else
			{
				r.Result = null;
			}

			return r;
		}

		/// <summary>
		/// On an Ok reply, credits the coins held in the pot, resets the pot counters, and keeps
		/// the amount taken as PotBonusLatestTakeCoins. The amount comes from local data, not from
		/// the reply.
		/// </summary>
		public IOperationResult<bool> CollectPotBonus()
		{
			ThrowIfNotConnectedToMaster();

			OperationResult<bool> r = new OperationResult<bool>();

			if (_client.OpCustom(OperationCode.ClaimPotBonus, true))
			{
				_client.ResponsesHandlingQueue[OperationCode.ClaimPotBonus] += rr =>
				{
					if (rr.ReturnCode == ErrorCode.Ok)
					{
						// The amount is read before the pot is zeroed. Example: 150 collectible
						// coins adds 150 coins and 0 gold, zeroes the pot and its decrease
						// counter, and records 150 as the latest take.
						var taken = _client.User.DbEntity.PotBonusCollectibleCoins;

						_client.MasterService.CurrenciesService.ChangeCurrencies(taken,0);
						_client.User.DbEntity.PotBonusCollectibleCoins = 0;
						_client.User.DbEntity.PotBonusDecreasedCounter = 0;
						_client.User.DbEntity.PotBonusLatestTakeCoins = taken;

						r.Result = true;
					}
					else
						r.Result = false;
				};
			}
			else
			{
				r.Result = false;
			}

			return r;
		}

		/// <summary>
		/// On an Ok reply, clears the pending flag and credits the comeback coins and gold that are
		/// already stored on the user entity. The reply itself carries no amounts that are read
		/// here.
		/// </summary>
		public IOperationResult<bool> CollectComeBackBonus()
		{
			ThrowIfNotConnectedToMaster();

			OperationResult<bool> r = new OperationResult<bool>();

			if (_client.OpCustom(OperationCode.CollectComeBackBonus, true))
			{
				_client.ResponsesHandlingQueue[OperationCode.CollectComeBackBonus] += rr =>
				{
					if (rr.ReturnCode == ErrorCode.Ok)
					{
						_client.User.DbEntity.HasComeBackBonus = false;
						_client.MasterService.CurrenciesService.ChangeCurrencies(
							_client.User.DbEntity.ComebackBonusCoins,
							_client.User.DbEntity.ComebackBonusGold);

						r.Result = true;
					}
					else
						r.Result = false;
				};
			}
			else
			{
				r.Result = false;
			}

			return r;
		}

		/// <summary>
		/// Clears the local discount at once, then notifies the server only when authenticated on
		/// the master server. In the Joining state, which the guard still accepts, only the local
		/// value is cleared.
		/// </summary>
		public void CancelDiscount()
		{
			ThrowIfNotConnectedToMaster();
			LastReceivedDiscount = null;
			if (_client.Server == QuaneRelClient.ServerConnection.MasterServer && _client.State == ClientState.Authenticated)
				_client.OpCustom(OperationCode.CancelDiscount, true);
		}

		/// <summary>
		/// Asks the matchmaker for a random game in any of the given modes and passes the preferred
		/// game servers from the probe. IsInMatching is true from the moment the request is sent. A
		/// non-Ok reply resets matching and hands the return code to the client's join-failure
		/// handling.
		/// </summary>
		public IOperationResult<bool> StartGame(GameMode[] modes, string mapName = null, bool debugFast = false)
		{
			if (modes == null)
				throw new ArgumentNullException(nameof(modes));
			if (modes.Length == 0)
				throw new ArgumentException("Value cannot be an empty collection.", nameof(modes));

			ThrowIfNotConnectedToMaster();

			// An empty array is sent when no finished probe result is usable.
			var nearestGameServers = GetPreferredGameServers();

			OperationResult<bool> r = new OperationResult<bool>();

			if (_client.OpCustom(OperationCode.JoinRandomGame, new JoinRandomGameRequest(modes, mapName, nearestGameServers, debugFast), true))
			{
				// Matching is marked before the reply arrives, so the state is Joining while
				// waiting. TryHandleEvent connects on MatchingCompleted only while IsInMatching is
				// set.
				SetInMatching();
				_client.ResponsesHandlingQueue[OperationCode.JoinRandomGame] += rr =>
				{
					if (rr.ReturnCode != ErrorCode.Ok)
					{
						_client.MasterService.ResetInMatching();
						r.Result = false;

						_client.HandleJoinFailed(rr.ReturnCode);
					}
					else
					{
						// Set again on Ok, so the flag and the Joining state are back in place
						// even if they were reset while the reply was pending.
						SetInMatching();
						r.Result = true;
					}
				};
			}
			else
			{
				r.Result = false;
			}

			return r;
		}

		/// <summary>
		/// Single-mode shortcut with no map name.
		/// </summary>
		public IOperationResult<bool> GetStartGame(GameMode mode, bool debugFast)
		{
			return StartGame(new[] { mode }, null, debugFast);
		}

		/// <summary>
		/// Moves the client to Joining. ThrowIfNotConnectedToMaster still accepts that state, so
		/// master requests remain allowed while matching.
		/// </summary>
		internal void SetInMatching()
		{
			IsInMatching = true;
			_client.State = ClientState.Joining;
		}

		/// <summary>
		/// Returns the client to Authenticated only from Joining on the master server. If the
		/// client has already moved on, for example to a game server, its state is left alone.
		/// </summary>
		internal void ResetInMatching()
		{
			IsInMatching = false;
			if (_client.State == ClientState.Joining && _client.Server == QuaneRelClient.ServerConnection.MasterServer)
				_client.State = ClientState.Authenticated;
		}

		/// <summary>
		/// Copies the probe reference once, so it cannot be swapped during the read. The filtered
		/// top results are used only when the probe is finished and the list is not null, and their
		/// order is kept. Example: a finished probe with two top entries gives their two values; an
		/// unfinished or missing probe gives an empty array.
		/// </summary>
		internal string[] GetPreferredGameServers()
		{
			var s = _nearestGameServerCheck;
			NearestServerCheck result = null;
			if (s != null && s.HasResult)
			{
				result = s.Result;
				Thread.MemoryBarrier();
				if (!result.IsFinished || result.FilteredResultsTop == null)
					result = null;
			}

			// The server sees only the Value of each top entry.
			var usedServers = result?.FilteredResultsTop.Select(t => t.Value).ToArray();
			var nearestGameServers = usedServers ?? new string[0];
			return nearestGameServers;
		}

		/// <summary>
		/// On Ok, leaves matching and goes straight back to Authenticated, without the Joining test
		/// that ResetInMatching makes.
		/// </summary>
		public IOperationResult<bool> CancelStartGame()
		{
			ThrowIfNotConnectedToMaster();

			OperationResult<bool> r = new OperationResult<bool>();

			if (_client.OpCustom(OperationCode.CancelMatching, true))
			{
				// The cancel result is read from a response under the JoinRandomGame code, not
				// from one under CancelMatching.
				_client.ResponsesHandlingQueue[OperationCode.JoinRandomGame] += rr =>
				{
					if (rr.ReturnCode == ErrorCode.Ok)
					{
						IsInMatching = false;
						_client.State = ClientState.Authenticated;
						r.Result = true;
					}
					else
						r.Result = false;
				};
			}
			else
			{
				r.Result = false;
			}

			return r;
		}

		/// <summary>
		/// This flag is up if we are waiting for response from the matchmaker. There should be check for either successfull joining to the room,
		/// the flag would not be reseted unless success or error response arrive or connection to master was dropped
		/// (in that case it should perhaps be an error in here).
		/// </summary>
		public bool IsInMatching { get; private set; }

		/// <summary>
		/// The admin commands are refused locally when there is no user or when AdminLevel is zero
		/// or less. No reply is awaited.
		/// </summary>
		public void AdminReloadStaticData()
		{
			ThrowIfNotConnectedToMaster();

			if (_client.User == null || _client.User.DbEntity.AdminLevel <= 0)
				throw new InvalidOperationException("No rights");

			_client.OpCustom(OperationCode.AdminReloadStaticData, true);
		}

		public void AdminRestartTournament()
		{
			ThrowIfNotConnectedToMaster();

			if (_client.User == null || _client.User.DbEntity.AdminLevel <= 0)
				throw new InvalidOperationException("No rights");

			_client.OpCustom(OperationCode.AdminRestartTournament, true);
		}

		/// <summary>
		/// Sends the timer together with the restart flag. AdminResetShutdownTimer uses this call
		/// with a timer of -1 and no restart.
		/// </summary>
		public void AdminSetShutdownTimer(int timer, bool restart)
		{
			ThrowIfNotConnectedToMaster();

			if (_client.User == null || _client.User.DbEntity.AdminLevel <= 0)
				throw new InvalidOperationException("No rights");

			_client.OpCustom(OperationCode.AdminSetShutdownTimer, new AdminSetShutdownTimerRequest
			{ Timer = timer, Restart = restart }, true);
		}

		public void AdminResetShutdownTimer()
		{
			AdminSetShutdownTimer(-1, false);
		}

		/// <summary>
		/// Equips the item locally as soon as the send succeeds, without waiting for a reply. An
		/// item whose static FireRate is zero within float epsilon goes to the armor slot, and any
		/// other item to the weapon slot; for example FireRate 0 gives armor and 2.5 gives weapon.
		/// </summary>
		public bool SelectCharacterItem(Character character, UserItem item)
		{
			ThrowIfNotConnectedToMaster();

			var itemStatic = _client.StaticData.Items[item.ItemInfoId];

			if (!_client.OpCustom(OperationCode.SelectItem, new SelectItemRequest { UserCharacterId = character.Id, UserItemId = item.Id }, true))
				return false;

			if (Math.Abs(itemStatic.FireRate) < float.Epsilon)
			{
				character.CurrentArmorItem = item;
			}
			else
			{
				character.CurrentWeaponItem = item;
			}

			return true;
		}

		public event TypedEventHandler<QuaneRelClient> OnReceivedFacebookConnectionBonus;
		/// <summary>
		/// Raised from HandleAuth with the decoded reply, once user and static data have been
		/// loaded and configured.
		/// </summary>
		internal event TypedEventHandler<QuaneRelClient, AuthenticateResponse> OnProcessingMasterAuthenticateResponse;

		///<summary>
		/// Initiates Purchase on the Server.
		/// Non synchronous call of the server method. Wait for the transaction result.
		/// </summary>
		public ITransaction Purchase<T>(ProductAdapter<T> adapter)
		{
			// Checks run in this order: null adapter, master connection, purchase state, then
			// matching. The adapter decides whether it may run during matching and performs the
			// request itself.
			if (adapter == null) throw new ArgumentNullException(nameof(adapter));
			ThrowIfNotConnectedToMaster();

			// CanPurchase accepts Authenticated or Joined, and the connection guard above accepts
			// Authenticated or Joining, so only Authenticated passes both checks.
			if (!CanPurchase)
				throw new InvalidOperationException("Can't buy now!");

			if (IsInMatching && !adapter.IsAllowedInMatching)
				throw new InvalidOperationException("Operation is not allowed in matching");

			return adapter.HandlePurchase(_client);
		}

		///<summary> Shortcut method to purchasing IAP object by serverside purchase
		///streamlined (in turn) to iap validation engine. Not all params need to be here, defaults should work in general.
		///</summary>
		public ITransaction PurchaseIapVerify(string itemId, string receiptData)
		{
			// Uses the first static IAP whose lowercased ShortId contains itemId, wraps it in a
			// Verify-mode adapter that carries the receipt, and passes it to Purchase, which
			// applies the connection, state and matching checks.
			if (String.IsNullOrEmpty(itemId))
			{
				throw new ArgumentException($"{nameof(itemId)} should not be null or empty!");
			}
			if (String.IsNullOrEmpty(receiptData))
			{
				throw new ArgumentException($"{nameof(receiptData)} should not be null or empty!");
			}

			// item that is matching our IAP logic name (IAP is indexed by platform iap object name)
			var iap = _client.StaticData.IAPs.Values.FirstOrDefault(x => x.ShortId.ToLower().IndexOf(itemId) >= 0);
			if (iap == null)
			{
				throw new InvalidOperationException($"Cannot find such an IAP object's name {itemId}");
			}

			// The product carries the receipt data. The remaining constructor arguments are passed
			// exactly as written.
			var itemAdapter = new IAPProductAdapter(new IAPProduct(iap.Id, iap.Id, receiptData), iap.IapType, 0, 0, 0, iap.OfferAdditionalPotionSlots)
			{
				IapRequestMode = IapRequestModeEnum.Verify
			};
			return _client.MasterService.Purchase(itemAdapter);
		}

		///<summary> Shortcut method to purchasing IAP object by serverside purchase
		///streamlined (in turn) to iap validation engine. Not all params need to be here, defaults should work in general.
		///</summary>
		public ITransaction PurchaseIapConsume(string transactionId, string itemId)
		{
			// Same IAP lookup as PurchaseIapVerify, but the product carries an empty receipt and
			// the adapter runs in Consume mode with the given transaction id.
			if (String.IsNullOrEmpty(itemId))
			{
				throw new ArgumentException($"{nameof(itemId)} should not be null or empty!");
			}
			if (String.IsNullOrEmpty(transactionId))
			{
				throw new ArgumentException($"{nameof(transactionId)} should not be null or empty!");
			}

			// item that is matching our IAP logic name (IAP is indexed by platform iap object name)
			var iap = _client.StaticData.IAPs.Values.FirstOrDefault(x => x.ShortId.ToLower().IndexOf(itemId) >= 0);
			if (iap == null)
			{
				throw new InvalidOperationException($"Cannot find such an IAP object's name {itemId}");
			}

			var itemAdapter = new IAPProductAdapter(new IAPProduct(iap.Id, iap.Id, String.Empty), iap.IapType, 0, 0, 0, iap.OfferAdditionalPotionSlots)
			{
				IapRequestMode = IapRequestModeEnum.Consume,
				TransactionId = transactionId
			};
			return _client.MasterService.Purchase(itemAdapter);
		}

		/// <summary>
		/// Does not wait for a reply. The local item changes later, when the UpgradeDelivered event
		/// arrives in TryHandleEvent.
		/// </summary>
		public void RequestFinishItemUpgrade(UserItem item)
		{
			ThrowIfNotConnectedToMaster();
			_client.OpCustom(OperationCode.FinishUpgrade, new FinishUpgradeRequest { UserItemId = item.Id }, true);
		}

		/// <summary>
		/// No connection check. On an Ok reply, adds n to the precise potion count at the current
		/// server time and stores the new count stamped with that same time; for example 2.5
		/// potions with n = 3 stores 5.5.
		/// </summary>
		public IOperationResult<bool> FuseRefillPotions(int n)
		{
			return Client.RequestAsync(OperationCode.FuseRefillPotions, new FuseRefillPotionsRequest(n), false).Chain(r =>
			{
				if (r.ReturnCode == ErrorCode.Ok)
				{
					Client.User.DbEntity.SetPotions(Client.User.DbEntity.GetPotionsPrecise(Client.ServerUtcNow) + n, Client.ServerUtcNow);
				}

				return r.ReturnCode == ErrorCode.Ok;
			});
		}

		/// <summary>
		/// Obsolete as an error, so any call to this method fails to compile and callers have to
		/// switch to ReserveChangeNickname.
		/// </summary>
		[Obsolete("Use ReserveChangeNickname. Если DbEntity.HasFreeNicknameChange = false (до вызова), то после вызова ReserveChangeNickname требуется подтвердить смену ника покупкой соответствующего IAP.", true)]
		public IOperationResult<short> ChangeNickname(string nickName, string country)
		{
			return ReserveChangeNickname(nickName, country);
		}

		/// <summary>
		/// Returns the server's return code. The nickname and country are written locally only when
		/// the code is 0 and the change was free at call time. A paid change leaves local data
		/// untouched until it is confirmed by a purchase.
		/// </summary>
		public IOperationResult<short> ReserveChangeNickname(string nickName, string country)
		{
			ThrowIfNotConnectedToMaster();

			if (string.IsNullOrEmpty(nickName))
				throw new ArgumentException("nickName");
			if (string.IsNullOrEmpty(country))
				throw new ArgumentException("country");

			// Captured before sending, so the callback acts on the free-change state as it was at
			// call time.
			var isFree = _client.User.DbEntity.HasFreeNicknameChange;

			OperationResult<short> r = new OperationResult<short>(s =>
			{
				if (s == 0 && isFree)
				{
					var u = _client.User.DbEntity;
					u.HasFreeNicknameChange = false;
					u.Nickname = nickName;
					u.Country = country;
				}
			});

			if (_client.OpCustom(OperationCode.ReserveChangeNickname, new ChangeNicknameRequest { Nickname = nickName, Country = country }, true))
			{
				_client.ResponsesHandlingQueue[OperationCode.ReserveChangeNickname] += rr =>
				{
					r.Result = rr.ReturnCode;
				};
			}
			else
			{
				// A failed send reports ErrorCode.Other as the result.
				r.Result = ErrorCode.Other;
			}

			return r;
		}

		/// <summary>
		/// Unless skipClientCheck is set, the request is first validated locally against the user,
		/// the matching flag, static data and the server time, and the collected reasons are thrown
		/// as an InvalidOperationException. On an Ok reply, the passed ability gets the new
		/// selection flag and sort token.
		/// </summary>
		public IOperationResult<bool> SetAbilityEquipped(UserAbility ability, bool equipped, int sortToken = 0, bool skipClientCheck = false)
		{
			if (ability == null) { throw new ArgumentNullException(nameof(ability)); }
			ThrowIfNotConnectedToMaster();

			var operationResult = new OperationResult<bool>(b =>
			{
				if (!b)
					return;

				ability.IsSelected = equipped;
				ability.ClientSortToken = sortToken;

				// The passed ability may be a different object from the one in the user entity, so
				// the entity copy gets the selection flag too. First throws if no entity ability
				// has that id.
				_client.User.DbEntity.Abilities.First(ua => ua.AbilityId == ability.AbilityId).IsSelected = equipped;
			});

			var request = new SelectOrDoubleAbilitiesRequest {
				AbilityInfoId = ability.AbilityId.Value,
				Set = equipped,
				SelectSetClientSortToken = sortToken
			};

			if (!skipClientCheck && !request.Check(_client.User, _client.MasterService.IsInMatching, _client.StaticData, Client.ServerUtcNow, out var checkedAbility, out var checkedCharacter, out var reasons))
			{
				throw reasons.ToInvalidOperationException();
			}

			if (_client.OpCustom(OperationCode.SelectAbilities, request, true))
			{
				_client.ResponsesHandlingQueue[OperationCode.SelectAbilities] += rr =>
				{
					operationResult.Result = rr.ReturnCode == ErrorCode.Ok;
				};
			}
			else
			{
				operationResult.Result = false;
			}

			return operationResult;
		}

		/// <summary>
		/// No connection check. On an Ok reply, PerformSwap applies the swap to the two passed
		/// objects; otherwise nothing changes.
		/// </summary>
		public IOperationResult<bool> SlotSwapAbilities(UserAbility abilityA, UserAbility abilityB)
		{
			if (abilityA == null) { throw new ArgumentNullException(nameof(abilityA)); }
			if (abilityB == null) { throw new ArgumentNullException(nameof(abilityB)); }

			return _client.RequestAsync(OperationCode.SlotSwapAbilities, new SlotSwapAbilitiesRequest(
				abilityA.AbilityId.Value, abilityB.AbilityId.Value), false).Chain(r =>
			{
				if (r.ReturnCode != ErrorCode.Ok) { return false; }
				SlotSwapAbilitiesRequest.PerformSwap(abilityA, abilityB);

				return true;
			});
		}

		/// <summary>
		/// Picks the user's character whose class name matches, ignoring case. First throws if no
		/// character matches.
		/// </summary>
		public IOperationResult<bool> SelectCharacter(string className)
		{
			return SelectCharacter(Client.User.DbEntity.Characters.First(x => string.Equals(x.PublicInfo.Class.Name, className, StringComparison.OrdinalIgnoreCase)));
		}

		/// <summary>
		/// On an Ok reply, the selected character is set on the user entity.
		/// </summary>
		public IOperationResult<bool> SelectCharacter(Character character)
		{
			if (character == null)
				throw new ArgumentNullException(nameof(character));

			ThrowIfNotConnectedToMaster();

			// Compares references, so a character object from a user copy that a later UserData
			// event replaced is rejected.
			if (_client.User.DbEntity.Characters.All(c => c != character))
				throw new ArgumentException("You can't select this character because it's not more present in the user entity");

			var operationResult = new OperationResult<bool>(b =>
			{
				if (b) { _client.User.DbEntity.SelectedCharacter = character; }
			});

			if (_client.OpCustom(OperationCode.SelectCharacter, new SelectCharacterRequest { UserCharacterId = character.Id }, true))
			{
				_client.ResponsesHandlingQueue[OperationCode.SelectCharacter] += rr =>
				{
					operationResult.Result = rr.ReturnCode == ErrorCode.Ok;
				};
			}
			else
			{
				operationResult.Result = false;
			}

			return operationResult;
		}
		
		/// <summary>
		/// Requires a linked Facebook id. On an Ok reply, credits the invite gold bonus and records
		/// the invite, with otherId parsed as a long using invariant culture.
		/// </summary>
		public IOperationResult<bool> InviteToFacebook(string otherId)
		{
			ThrowIfNotConnectedToMaster();

			if (!_client.User.DbEntity.FacebookId.HasValue)
				throw new InvalidOperationException("Facebook is not connected");

			var operationResult = new OperationResult<bool>(b =>
			{
				if (b)
				{
					/* провести через валюту */
					_client.MasterService.CurrenciesService.ChangeCurrencies(0, _client.StaticData.FacebookInviteGoldBonus);
					_client.User.DbEntity.FacebookInvites.Add(new UserFacebookInvite { To = long.Parse(otherId, NumberFormatInfo.InvariantInfo) });
				}
			});

			if (_client.OpCustom(OperationCode.ProcessFacebookInvite, new ProcessFacebookInviteRequest { InvitedUserId = otherId }, true))
			{
				_client.ResponsesHandlingQueue[OperationCode.ProcessFacebookInvite] += rr =>
				{
					operationResult.Result = rr.ReturnCode == ErrorCode.Ok;
				};
			}
			else
			{
				operationResult.Result = false;
			}

			return operationResult;
		}

		/// <summary>
		/// If the like bonus was already received, returns an already completed false result
		/// without contacting the server. On an Ok reply, credits the gold reward and sets the
		/// flag, so a second call stays local.
		/// </summary>
		public IOperationResult<bool> ReceivePageLikeReward(string userFbToken)
		{
			if (userFbToken == null)
				throw new ArgumentNullException(nameof(userFbToken));
			ThrowIfNotConnectedToMaster();

			if (_client.User.DbEntity.FbLikeBonusReceived)
				return new OperationResult<bool>(false);

			var operationResult = new OperationResult<bool>(b =>
			{
				if (b)
				{
					_client.MasterService.CurrenciesService.ChangeCurrencies(0, _client.StaticData.FacebookLikePageGoldReward);
					_client.User.DbEntity.FbLikeBonusReceived = true;
				}
			});

			if (_client.OpCustom(OperationCode.GetFbLikeReward, new GetFbLikeRewardRequest { UserFbToken = userFbToken }, true))
			{
				_client.ResponsesHandlingQueue[OperationCode.GetFbLikeReward] += rr =>
				{
					operationResult.Result = rr.ReturnCode == ErrorCode.Ok;
				};
			}
			else
			{
				operationResult.Result = false;
			}

			return operationResult;
		}

		/// <summary>
		/// Returns whether the report was sent; no reply is awaited.
		/// </summary>
		public bool Report(string message, ReportType type)
		{
			if (message == null)
				throw new ArgumentNullException(nameof(message));
			ThrowIfNotConnectedToMaster();

			return _client.OpCustom(OperationCode.Report, new ReportRequest { Message = message, Type = type }, true);
		}

		/// <summary>
		/// Guard for master-only requests: the client must be on the master server and in the
		/// Authenticated or Joining state. For example, a client on a game server fails the first
		/// test, and ConnectedToMaster before authentication fails the second.
		/// </summary>
		void ThrowIfNotConnectedToMaster()
		{
			if (_client.Server != QuaneRelClient.ServerConnection.MasterServer)
			{
				throw new InvalidOperationException("Not connected to master server, currently on game server");
			}

			if (_client.State != ClientState.Authenticated && _client.State != ClientState.Joining)
			{
				throw new InvalidOperationException($"Not connected to master server, state = {_client.State}");
			}
		}

		public event Action<string> OnUserSignatureChanged;

		#region Users

		/// <summary>
		/// No connection check. On an Ok reply, users without a Facebook id are dropped and the
		/// rest are grouped by that id, so one id can map to several users. A non-Ok reply gives
		/// null.
		/// </summary>
		public IOperationResult<Dictionary<long, UserZ.PublishedInfo[]>> GetUsersByFacebook(long[] fbIds)
		{
			var read = _client.RequestAsync(OperationCode.GetUsersByFb,
				new GetUsersByFbRequest { FacebooksIds = fbIds }, false);

			return read.Chain(rr =>
			{
				if (rr.ReturnCode != ErrorCode.Ok)
					return null;

				var response = DataContract.Response<GetUsersByFbResponse>(rr.Parameters);

				return response.Result.Where(x => x.FacebookId.HasValue)
					.GroupBy(x => x.FacebookId.Value)
					.ToDictionary(x => x.Key, x => x.ToArray());
			});
		}

		public IOperationResult<UserZ.PublishedInfo[]> GetUsersByXP(int count, bool myCountry)
		{
			return GetUsers(OperationCode.GetUsersByXP, count, myCountry);
		}

		public IOperationResult<UserZ.PublishedInfo[]> GetUsersByRating(int count, bool myCountry)
		{
			return GetUsers(OperationCode.GetUsersByRating, count, myCountry);
		}

		/// <summary>
		/// Shared by the XP and rating lists. A failed send gives an empty array at once, a non-Ok
		/// reply gives null, and on Ok each entry is replaced in place by the client's configured
		/// copy.
		/// </summary>
		public IOperationResult<UserZ.PublishedInfo[]> GetUsers(OperationCode op, int count, bool myCountry)
		{
			ThrowIfNotConnectedToMaster();

			if (!_client.OpCustom(op,
				new GetUsersByRequest { Count = count, MyCountry = myCountry }, true))
				return new OperationResult<UserZ.PublishedInfo[]>(new UserZ.PublishedInfo[0]);

			OperationResult<UserZ.PublishedInfo[]> r = new OperationResult<UserZ.PublishedInfo[]>();

			_client.ResponsesHandlingQueue[op] += rr =>
			{
				if (rr.ReturnCode != ErrorCode.Ok)
				{
					r.Result = null;
				}
				else
				{
					UserZ.PublishedInfo[] response = DataContract.Response<GetUsersResponse>(rr.Parameters).Users;

					foreach (var i in Enumerable.Range(0, response.Length))
					{
						response[i] = _client.ConfigureUserInfo(response[i]);
					}

					r.Result = response;
				}
			};

			return r;
		}

		/// <summary>
		/// A failed send or non-Ok reply gives a new, empty PublishedInfo rather than null, so
		/// callers can tell failure apart only by its contents.
		/// </summary>
		public IOperationResult<UserZ.PublishedInfo> GetUser(string nickName)
		{
			ThrowIfNotConnectedToMaster();

			if (!_client.OpCustom(OperationCode.GetUser,
				new GetUserRequest { NickName = nickName }, true))
				return new OperationResult<UserZ.PublishedInfo>(new UserZ.PublishedInfo());

			OperationResult<UserZ.PublishedInfo> r = new OperationResult<UserZ.PublishedInfo>();

			_client.ResponsesHandlingQueue[OperationCode.GetUser] += rr =>
			{
				if (rr.ReturnCode == ErrorCode.Ok)
				{
					UserZ.PublishedInfo response = DataContract.Response<GetUserResponse>(rr.Parameters).User;

					r.Result = _client.ConfigureUserInfo(response);
				}
				else
				{
					r.Result = new UserZ.PublishedInfo();
				}
			};

			return r;
		}

		/// <summary>
		/// Returns the configured users keyed by Id, or null on a non-Ok reply. ToDictionary throws
		/// if the reply repeats an id.
		/// </summary>
		public IOperationResult<Dictionary<int, UserZ.PublishedInfo>> GetUsers(int[] ids, bool fullInfo = false)
		{
			return _client.RequestAsync(OperationCode.GetUsersById, new GetUsersByIdRequest(ids, fullInfo), false).Chain(x =>
				{
					if (x.ReturnCode == ErrorCode.Ok)
					{
						return DataContract
							.Response<GetUsersResponse>(x.Parameters)
							.Users
							.Select(xx => _client.ConfigureUserInfo(xx))
							.ToDictionary(xx => xx.Id);
					}

					return null;
				});
		}

		/// <summary>
		/// Same flow as the nickname lookup, keyed by id; both lookups register their reply handler
		/// under the GetUser code.
		/// </summary>
		public IOperationResult<UserZ.PublishedInfo> GetUser(int userId)
		{
			ThrowIfNotConnectedToMaster();

			if (!_client.OpCustom(OperationCode.GetUser,
				new GetUserRequest { Id = userId }, true))
				return new OperationResult<UserZ.PublishedInfo>(new UserZ.PublishedInfo());

			OperationResult<UserZ.PublishedInfo> r = new OperationResult<UserZ.PublishedInfo>();

			_client.ResponsesHandlingQueue[OperationCode.GetUser] += rr =>
			{
				if (rr.ReturnCode == ErrorCode.Ok)
				{
					UserZ.PublishedInfo response = DataContract.Response<GetUserResponse>(rr.Parameters).User;

					r.Result = _client.ConfigureUserInfo(response);
				}
				else
				{
					r.Result = new UserZ.PublishedInfo();
				}
			};

			return r;
		}

		/// <summary>
		/// Same result rules as GetUsers: an empty array when the send fails, null on an error
		/// reply, and configured entries on Ok.
		/// </summary>
		public IOperationResult<UserZ.PublishedInfo[]> FindMatchingUsers(string nickName)
		{
			ThrowIfNotConnectedToMaster();

			if (!_client.OpCustom(OperationCode.FindMatchingUsers,
				new FindMatchingUsersRequest { Nickname = nickName }, true))
				return new OperationResult<UserZ.PublishedInfo[]>(new UserZ.PublishedInfo[0]);

			OperationResult<UserZ.PublishedInfo[]> r = new OperationResult<UserZ.PublishedInfo[]>();

			_client.ResponsesHandlingQueue[OperationCode.FindMatchingUsers] += rr =>
			{
				if (rr.ReturnCode != ErrorCode.Ok)
				{
					r.Result = null;
				}
				else
				{
					UserZ.PublishedInfo[] response = DataContract.Response<FindMatchingUsersResponse>(rr.Parameters).Users;

					foreach (var i in Enumerable.Range(0, response.Length))
					{
						response[i] = _client.ConfigureUserInfo(response[i]);
					}

					r.Result = response;
				}
			};

			return r;
		}

		#endregion

		/// <summary>
		/// Sends the result without waiting for a reply.
		/// </summary>
		public void SendRateUsResult(RateUsResultType result)
		{
			ThrowIfNotConnectedToMaster();

			_client.OpCustom(OperationCode.RateUs, new RateUsRequest { ResultCasted = result }, true);
		}

		/// <summary>
		/// On an Ok reply, only the enabled flag is stored locally; the token is sent but not kept
		/// on the user entity.
		/// </summary>
		public IOperationResult<bool> ChangePushSettings(bool isEnabled, string token)
		{
			ThrowIfNotConnectedToMaster();

			if (!_client.OpCustom(OperationCode.SetPushToken, new SetPushTokenRequest { Enabled = isEnabled, Token = token }, true))
				return new OperationResult<bool>(false);

			OperationResult<bool> r = new OperationResult<bool>(rr =>
			{
				if (rr)
				{
					_client.User.DbEntity.IsPushEnabled = isEnabled;
				}
			});

			_client.ResponsesHandlingQueue[OperationCode.SetPushToken] += rr =>
			{
				r.Result = rr.ReturnCode == ErrorCode.Ok;
			};

			return r;
		}

		/// <summary>
		/// Maps true to Anyone and false to None. Obsolete as an error, so calls fail to compile.
		/// </summary>
		[Obsolete("Use SetPublishingOnlineStatusMode", true)]
		public IOperationResult<bool> SetAllowPublishingOnlineStatus(bool allow)
		{
			return SetPublishingOnlineStatusMode(allow ? PublishingOnlineStatusMode.Anyone : PublishingOnlineStatusMode.None);
		}

		/// <summary>
		/// No connection check. On an Ok reply, the mode is stored on the user entity.
		/// </summary>
		public IOperationResult<bool> SetPublishingOnlineStatusMode(PublishingOnlineStatusMode value)
		{
			return _client.RequestAsync(
				OperationCode.SetPublishingOnlineStatusMode,
				new GenericEnumRequest<PublishingOnlineStatusMode>(value),
				false)
				.Chain(rr =>
				{
					if (rr.ReturnCode == ErrorCode.Ok)
					{
						_client.User.DbEntity.PublishingOnlineStatusMode = value;
						return true;
					}

					return false;
				});
		}

		/// <summary>
		/// Each moderator flag is true only for an Ok reply. The user and guild flags share one
		/// request type, with the target id first and the note second.
		/// </summary>
		public IOperationResult<bool> SendModeratorFlagOnUserProfile(int userId, string note)
		{
			return _client.RequestAsync(OperationCode.SendModeratorFlagOnUserProfile, new SendModeratorFlagRequest(userId, note), false).ChainAsOkOrError();
		}

		public IOperationResult<bool> SendModeratorFlagOnGuildProfile(int guildId, string note)
		{
			return _client.RequestAsync(OperationCode.SendModeratorFlagOnGuildProfile, new SendModeratorFlagRequest(guildId, note), false).ChainAsOkOrError();
		}

		/// <summary>
		/// Chat flags send the chat history as the note, together with the message type.
		/// </summary>
		public IOperationResult<bool> SendModeratorFlagOnChat(int userId, string chatHistory, ChatMessageType type)
		{
			return _client.RequestAsync(OperationCode.SendModeratorFlagOnUserChat, new SendModeratorFlagRequest(userId, chatHistory) { ChatMessageType = type }, false).ChainAsOkOrError();
		}

		/// <summary>
		/// On an Ok reply, mirrors the flag in OutgoingFlags. Setting adds an entry for the target
		/// and type only when none exists, so repeated calls add no duplicates; clearing removes
		/// the entries that match that pair.
		/// </summary>
		public IOperationResult<bool> SetUserFlagged(int userId, bool flagged, UserFlagType type)
		{
			ThrowIfNotConnectedToMaster();

			if (!_client.OpCustom(OperationCode.SetUserAutoFlaggedForChat, new SetUserFlaggedRequest { Type = type, SetFlagged = flagged, UserId = userId }, true))
				return new OperationResult<bool>(false);

			OperationResult<bool> r = new OperationResult<bool>(rr =>
			{
				if (rr)
				{
					if (flagged)
					{
						var flag = _client.User.DbEntity.OutgoingFlags.FirstOrDefault(f => f.TargetUserId == userId && f.UserFlagType == type);
						if (flag == null)
						{
							_client.User.DbEntity.OutgoingFlags.Add(new UserFlag { TargetUserId = userId, UserFlagType = type });
						}
					}
					else
					{
						_client.User.DbEntity.OutgoingFlags.RemoveWhere(f => f.TargetUserId == userId && f.UserFlagType == type);
					}
				}
			});

			_client.ResponsesHandlingQueue[OperationCode.SetUserAutoFlaggedForChat] += rr => { r.Result = rr.ReturnCode == ErrorCode.Ok; };

			return r;
		}


		/// <summary>
		/// On an Ok reply, stores the signature and raises OnUserSignatureChanged with it. A failed
		/// send returns false and raises nothing.
		/// </summary>
		public IOperationResult<bool> SetUserSignature(string signature)
		{
			ThrowIfNotConnectedToMaster();

			if (!_client.OpCustom(OperationCode.SetUserSignature, new SetUserSignatureRequest { Signature = signature }, true))
				return new OperationResult<bool>(false);

			OperationResult<bool> r = new OperationResult<bool>(rr =>
			{
				var newSignature = signature;

				if (rr)
				{
					_client.User.DbEntity.Signature = newSignature;
					OnUserSignatureChanged?.Invoke(newSignature);
				}
			});

			_client.ResponsesHandlingQueue[OperationCode.SetUserSignature] += rr => { r.Result = rr.ReturnCode == ErrorCode.Ok; };

			return r;
		}

		#region Facebook

		/// <summary>
		/// A null friends list is rejected here because SetFacebookInternal treats a null id and
		/// list as an unlink. A facebookId of 0 is rejected as well.
		/// </summary>
		public IOperationResult<bool> SetFacebook(long facebookId, long[] friends)
		{
			if (friends == null)
				throw new ArgumentNullException(nameof(friends), "To unlink use ResetFacebook");
			if (facebookId == 0)
				throw new ArgumentException("Invalid facebook id", nameof(facebookId));

			return SetFacebookInternal(facebookId, friends);
		}

		/// <summary>
		/// Resends the currently linked id with a new friends list, which goes through the same
		/// link flow, including the first-link reward check.
		/// </summary>
		public IOperationResult<bool> UpdateFacebookFriends(long[] friends)
		{
			if (friends == null)
				throw new ArgumentNullException(nameof(friends));
			var facebookId = _client.User.DbEntity.FacebookId;
			if (facebookId == null)
				throw new InvalidOperationException("FacebookId is not set");

			return SetFacebookInternal(facebookId, friends);
		}

		/// <summary>
		/// Sends a null id and friends list; on an Ok reply FacebookId and the verified id both
		/// become null.
		/// </summary>
		public IOperationResult<bool> ResetFacebook()
		{
			return SetFacebookInternal();
		}

		/// <summary>
		/// On an Ok reply, stores the id and clears the verified id when it differs. On the first
		/// successful link it grants the connection gold and VIP points, and raises the VIP rank to
		/// 1 when the rank is lower and static data defines rank 1.
		/// </summary>
		IOperationResult<bool> SetFacebookInternal(long? facebookId = null, long[] friends = null)
		{
			ThrowIfNotConnectedToMaster();

			if (!_client.OpCustom(OperationCode.SetFacebook, new SetFacebookRequest { FacebookId = facebookId, Friends = friends }, true))
				return new OperationResult<bool>(false);

			OperationResult<bool> r = new OperationResult<bool>();
			// Read at call time, and the flag is checked again inside the callback. If two links
			// overlap, the grant happens once, although each callback raises the bonus event.
			var rewardReceived = _client.User.DbEntity.FbConnectionRewardReceived;

			_client.ResponsesHandlingQueue[OperationCode.SetFacebook] += rr =>
			{
				bool ok = rr.ReturnCode == ErrorCode.Ok;

				if (ok)
				{
					_client.User.DbEntity.FacebookId = facebookId;
					// Example: with verified id 100, linking 200 clears the verified id, relinking
					// 100 keeps it, and unlinking clears it because null differs from 100.
					if (_client.User.DbEntity.FacebookIdVerified != facebookId)
						_client.User.DbEntity.FacebookIdVerified = null;

					if (!rewardReceived)
					{
						if (!_client.User.DbEntity.FbConnectionRewardReceived) //protect against race conditions
						{
							_client.User.DbEntity.FbConnectionRewardReceived = true;
							/* provide gold bonus */
							_client.MasterService.CurrenciesService.ChangeCurrencies(0, _client.StaticData.FacebookConnectionGoldBonus);
							/* provide vip bonus for the first time login with Facebook */
							_client.Balance.Vip.AddVipBalancePoints(_client.User, _client.StaticData.VipFacebookLoginPointsBonus, _client.ServerUtcNow);

							// A user already at rank 3 keeps that rank. The rank is set only when
							// the current rank number is below 1 and rank 1 exists in static data.
							if (_client.Balance.Vip.GetVipRank(_client.User, _client.ServerUtcNow).Nr < 1 && _client.StaticData.VipRanks.ContainsKey(1))
							{
								_client.Balance.Vip.SetVipRank(_client.User, _client.StaticData.VipRanks[1], _client.ServerUtcNow);
							}
						}
						OnReceivedFacebookConnectionBonus.Raise(_client);
					}
				}

				r.Result = ok;
			};

			return r;
		}

		/// <summary>
		/// Casts the return code to SetAuthenticationFactorResponse. On Ok it marks the currently
		/// linked FacebookId as verified, not an id taken from the token.
		/// </summary>
		public IOperationResult<SetAuthenticationFactorResponse> VerifyFacebook(string token, bool allowUnlinkingExisting)
		{
			if (token == null)
				throw new ArgumentNullException(nameof(token));

			return _client.RequestAsync(OperationCode.VerifyFacebook, new VerifyFacebookRequest(token, allowUnlinkingExisting)).Chain(r =>
			{
				var ret = (SetAuthenticationFactorResponse)r.ReturnCode;
				if (ret == SetAuthenticationFactorResponse.Ok)
				{
					_client.User.DbEntity.FacebookIdVerified = _client.User.DbEntity.FacebookId;
				}
				return ret;
			});
		}

		/// <summary>
		/// Requires a linked Facebook id and returns the return code cast to the sync response
		/// type; nothing is stored locally.
		/// </summary>
		public IOperationResult<SyncFriendsFacebookRequest.ResponseType> SyncFriendsFacebook(string token)
		{
			if (token == null)
				throw new ArgumentNullException(nameof(token));
			if (_client.User.DbEntity.FacebookId == null)
				throw new ArgumentNullException("FacebookId", "User's FacebookId should be set for this operation!");

			return _client.RequestAsync(OperationCode.SyncFriendsFacebook, new SyncFriendsFacebookRequest(token)).Chain(r => (SyncFriendsFacebookRequest.ResponseType)r.ReturnCode);
		}

		#endregion

		/// <summary>
		/// On an Ok reply, sets the viewed flag if the message exists locally. A message that is
		/// missing locally still gives true.
		/// </summary>
		public IOperationResult<bool> SetIncomingSupportMessageViewed(int id, bool viewed)
		{
			return _client.RequestAsync(OperationCode.SetIncomingSupportMessageViewed, new SetIncomingSupportMessageViewed(id, viewed), false).Chain(xx =>
			{
				if (xx.ReturnCode == ErrorCode.Ok)
				{
					var fromDb = _client.User.DbEntity.IncomingSupportMessages.FirstOrDefault(x => x.Id == id);
					if (fromDb != null)
						fromDb.WasViewed = viewed;

					return true;
				}

				return false;
			});
		}

		/// <summary>
		/// A null id is rejected because the internal call uses null to unlink.
		/// </summary>
		public IOperationResult<SetAuthenticationFactorResponse> SetGameCenter(string gameCenterId, GameCenterAuthArgs argsIfAllowUnlinkingExisting)
		{
			if (gameCenterId == null)
				throw new ArgumentNullException(nameof(gameCenterId), "To unlink use ResetGameCenter");

			return SetGameCenterInternal(gameCenterId, argsIfAllowUnlinkingExisting);
		}

		/// <summary>
		/// Sends a null id and reduces the factor response to true only for Ok.
		/// </summary>
		public IOperationResult<bool> ResetGameCenter()
		{
			return SetGameCenterInternal().Chain(xx => xx == SetAuthenticationFactorResponse.Ok);
		}

		/// <summary>
		/// On Ok, stores the given id on the user entity, or null after a reset. The result is the
		/// return code cast to the factor response type.
		/// </summary>
		IOperationResult<SetAuthenticationFactorResponse> SetGameCenterInternal(string gameCenterId = null, GameCenterAuthArgs argsIfAllowUnlinkingExisting = null)
		{
			// http://stackoverflow.com/questions/11247752/what-are-the-rules-for-local-variable-capture-in-c-sharp
			return _client.RequestAsync(OperationCode.SetGameCenter, new SetGameCenterRequest(gameCenterId, argsIfAllowUnlinkingExisting)).Chain(r =>
			{
				var ret = (SetAuthenticationFactorResponse)r.ReturnCode;
				if (ret == SetAuthenticationFactorResponse.Ok)
				{
					_client.User.DbEntity.GameCenterId = gameCenterId;
				}
				return ret;
			});
		}

		/// <summary>
		/// An empty token is rejected. Unlinking goes through ResetGooglePlayService, which sends a
		/// null token.
		/// </summary>
		public IOperationResult<SetAuthenticationFactorResponse> SetGooglePlayService(string IdToken, bool allowUnlinkingExisting = false)
		{
			if (String.IsNullOrEmpty(IdToken))
				throw new ArgumentException(nameof(IdToken), "Token is Empty. To unlink use ResetGooglePlayService");

			return SetGooglePlayServiceInternal(IdToken, allowUnlinkingExisting);
		}

		/// <summary>
		/// An Ok return code carries a typed reply whose own Response field decides success, and
		/// only then is AndroidUserId stored. A non-Ok return code is cast straight to the factor
		/// response type.
		/// </summary>
		IOperationResult<SetAuthenticationFactorResponse> SetGooglePlayServiceInternal(string idToken = null, bool allowUnlinkingExisting = false)
		{
			return _client.RequestAsync(OperationCode.SetGooglePlayService, new SetGooglePlayServiceRequest(idToken, allowUnlinkingExisting)).Chain(r =>
			{
				if (r.ReturnCode == ErrorCode.Ok)
				{
					var typedResp = DataContract.Response<SetGooglePlayServiceResponse>(r.Parameters);
					if (typedResp.Response == SetAuthenticationFactorResponse.Ok)
					{
						_client.User.DbEntity.AndroidUserId = typedResp.AndroidUserId;
					}

					return typedResp.Response;
				}

				return (SetAuthenticationFactorResponse)r.ReturnCode;
			});
		}

		public IOperationResult<bool> ResetGooglePlayService()
		{
			return SetGooglePlayServiceInternal().Chain(xx => xx == SetAuthenticationFactorResponse.Ok);
		}

		/// <summary>
		/// On an Ok reply, stores the avatar on the user entity.
		/// </summary>
		public IOperationResult<bool> SetAvatar(string avatar)
		{
			ThrowIfNotConnectedToMaster();

			if (!_client.OpCustom(OperationCode.SetAvatar, new SetAvatarRequest { Avatar = avatar }, true))
				return new OperationResult<bool>(false);

			OperationResult<bool> r = new OperationResult<bool>(rr =>
			{
				if (rr)
				{
					_client.User.DbEntity.Avatar = avatar;
				}
			});

			_client.ResponsesHandlingQueue[OperationCode.SetAvatar] += rr =>
			{
				r.Result = rr.ReturnCode == ErrorCode.Ok;
			};

			return r;
		}

		///<param name="step">Use step numbers starting from 1. This number will be stored in the database.
		/// It doesn't have specific meaning, so it's up to Unity devs if you want to panic if there won't be that order</param>
		public IOperationResult<bool> SetTutorialStep(TutorialType type, int step)
		{
			return SetTutorialStepOrFinish(type, step, false);
		}

		public IOperationResult<bool> SetTutorialFinished(TutorialType type)
		{
			return SetTutorialStepOrFinish(type, 0, true);
		}

		/// <summary>
		/// Finishing sets IsFinished on the first tutorial of this type and, once every tutorial is
		/// finished, sets WereAllTutorialsPassed. A step update only stores the step. First throws
		/// if the user has no tutorial of this type. Example: with two tutorials where the first is
		/// already done, finishing the second sets the all-passed flag.
		/// </summary>
		IOperationResult<bool> SetTutorialStepOrFinish(TutorialType type, int step, bool isTutorialFinished)
		{
			return _client.RequestAsync(OperationCode.TutorialSetStepOrFinish, new TutorialSetStepRequest(type, step, isTutorialFinished), false).Chain(r =>
			{
				if (r.ReturnCode == ErrorCode.Ok)
				{
					if (isTutorialFinished)
					{
						_client.User.DbEntity.Tutorials.First(t => t.TutorialType == type).IsFinished = true;
						if (_client.User.DbEntity.Tutorials.All(tutorial => tutorial.IsFinished))
						{
							_client.User.DbEntity.WereAllTutorialsPassed = true;
						}
					}
					else
						_client.User.DbEntity.Tutorials.First(t => t.TutorialType == type).Step = step;

					return true;
				}

				return false;
			});
		}

		/// <summary>
		/// Sends no request body and makes no local change; the result is true only for an Ok
		/// reply.
		/// </summary>
		public IOperationResult<bool> GetChestTutorialSupply()
		{
			return _client.RequestAsync(OperationCode.TutorialFirstChestSupply, null, false).Chain(r =>
			{
				if (r.ReturnCode == ErrorCode.Ok)
				{
					return true;
				}

				return false;
			});
		}

		/// <summary>
		/// Passes the given device fields as they are and reports only whether the reply was Ok;
		/// nothing is stored locally.
		/// </summary>
		public IOperationResult<bool> SendBraredexAnaliticsData(string platformVersion, string deviceName, string deviceAdvertisingId, string userAgent,
			string referrer, string locale)
		{
			return _client.RequestAsync(OperationCode.SendBraredexAnalitics,
				new SendBraredexAnaliticsRequest(platformVersion, deviceName, deviceAdvertisingId, userAgent, referrer, locale), false)
				.Chain(r =>
				{
					if (r.ReturnCode == ErrorCode.Ok)
					{
						return true;
					}

					return false;
				});
		}

		public IOperationResult<bool> SetAbilityViewed(int abilityId)
		{
			return SetAbilityViewed(new[] { abilityId });
		}

		/// <summary>
		/// On an Ok reply, marks as viewed every local ability whose id is in the list. An ability
		/// with no id is compared as 0.
		/// </summary>
		public IOperationResult<bool> SetAbilityViewed(int[] abilityIds)
		{
			return _client.RequestAsync(OperationCode.SetAbilityViewed, new SetAbilityViewedRequest(abilityIds), false).Chain(r =>
			{
				if (r.ReturnCode == ErrorCode.Ok)
				{
					foreach (var ability in _client.User.DbEntity.Abilities.Where(ability => abilityIds.Contains(ability.AbilityId ?? 0)))
					{
						ability.IsViewed = true;
					}

					return true;
				}

				return false;
			});
		}

		#region event handlers

		/// <summary>
		/// Dispatches master events by code and returns true for a handled code, or false for any
		/// other code.
		/// </summary>
		bool IPhotonEventsHandler.TryHandleEvent(EventData photonEvent)
		{
			switch (photonEvent.Code)
			{
				case (byte)Events.SharedEventCodes.UpgradeDelivered:
					{
						var e = DataContract.Event<UpgradeDeliveredEvent>(photonEvent);
						// The item and a character of the item's class must exist locally, or
						// First throws. The new stage is set, the character's current stock is
						// recomputed from balance data, and the upgrade timing fields are cleared
						// before subscribers are told.
						var item = _client.User.DbEntity.Items.First(el => el.Id == e.UserItemId);

						var itemInfo = _client.StaticData.Items[item.ItemInfoId];
						var character = _client.User.DbEntity.Characters.Where(c => c.PublicInfo.Class.Id == itemInfo.Class.Id)
							.First();

						item.UpgradeStage = e.UpgradeStage;
						// Recomputed after UpgradeStage is set, so the stock takes the upgraded
						// item into account.
						character.PublicInfo.CurrentStock = _client.Balance.Player.Class(character.PublicInfo.ClassId).GetCharacterCurrentStock(_client.User, character, Client.ServerUtcNow).CloneAndMakeRef();
						item.UpgradeStartedAt = null;
						item.UpgradeEndAt = null;
						item.IsUpgradeQuickDeliveryDone = false;

						OnUpgradeFinished?.Invoke(item);
					}
					break;
				case (byte)EventCode.CharacterOrUserXPChanged:
					{
						var e = DataContract.Event<CharacterOrUserXPChangedEvent>(photonEvent);
						// A CharacterId of 0 means the event is for the user; any other id names
						// the character.
						if (e.CharacterId != 0)
						{
							Character cC = _client.User.DbEntity.Characters.First(c => c.Id == e.CharacterId);
							// When IsAfterUserData is set, the values are not copied, and the XP
							// event reports the value already held locally.
							if (!e.IsAfterUserData)
							{
								cC.PublicInfo.XP = e.XP;
								_client.User.DbEntity.TournamentClassXP = e.TournamentXP;
							}

							OnCharacterXPChanged?.Invoke(cC.PublicInfo.XP);
							if (e.LevelUp)
							{
								OnCharacterLevelUp?.Invoke(this, new LevelUpEventArgs(e.Level, cC));
							}
						}
						else
						{
							if (!e.IsAfterUserData)
							{
								Console.WriteLine($"CharacterOrUserXPChanged event, !e.IsAfterUserData, new xp = {e.XP}");
								_client.User.DbEntity.UpdateableData.XP = e.XP;
								_client.User.DbEntity.TournamentXP = e.TournamentXP;
							}

							// Reports the entity's XP property, read after UpdateableData.XP was
							// set above.
							OnUserXPChanged?.Invoke(_client.User.DbEntity.XP);
							if (e.LevelUp)
							{
								OnUserLevelUp?.Invoke(this, new LevelUpEventArgs(e.Level, null));
							}
						}
					}
					break;
				case (byte)EventCode.UserData:
					{
						var e = DataContract.Event<UserDataEvent>(photonEvent);
						// Full user refresh: the data is deserialized into the existing user
						// object and configured against static data, then the update event runs,
						// which also rechecks the ban.
						_client.User = (UserService)ProtocolTypesInitializer.Deserialize(e.SerializedUser, _client.User, typeof(UserService));
						_client.User.DbEntity.Configure(_client.StaticData);

						_client.RaiseOnUserDataUpdated();
					}
					break;
				case (byte)EventCode.DailyBonusNotify:
					{
						var e = DataContract.Event<DailyBonusEvent>(photonEvent);
						// One event can report both a new cycle and a day; the cycle event is
						// raised first, and a Day of 0 raises no day notification.
						if (e.NewCycleJustStarted)
						{
							OnDailyBonusCycleStarted?.Invoke();
						}

						if (e.Day > 0)
						{
							OnDailyBonusNotify?.Invoke(new DailyBonusRewardsNotification(
								_client.StaticData.DailyBonuses[e.Day].Reward, e.Day, e.Coins, e.Gold,
								_client.StaticData.DailyBonuses[e.Day]));
						}
					}
					break;
				case (byte)EventCode.Discount:
					{
						var e = DataContract.Event<DiscountEvent>(photonEvent);
						// Stored before the handlers run, so CurrentDiscount already returns it
						// while they run.
						var dde = LastReceivedDiscount = e;
						OnDiscountAvailable?.Invoke(dde);
					}
					break;
				case (byte)EventCode.MatchResults:
					{
						var e = DataContract.Event<MatchResultsEvent>(photonEvent);
						MatchResults results = e.Results;
						// Cumulative stats are loaded into the user entity before subscribers see
						// the results.
						CumulativeStatsExtensions.LoadCumulativeStats(results, Client.User.DbEntity);
						OnMatchResultsReceived?.Invoke(results);
					}
					break;


				case (byte) EventCode.ShutdownTimerUpdated:
				{
					var e = DataContract.Event<ShutdownTimerUpdatedEvent>(photonEvent);
					// Kept for ShutdownServerTime and passed to subscribers; the stored value is
					// cleared again on disconnect.
					ShutdownServerTime = e.ServerUtcTime;
					OnShutdownTimeUpdated?.Invoke(this, e.ServerUtcTime);
					break;
				}

				case (byte)EventCode.MatchingCompleted:
					{
						// from matchmaker
						var response = DataContract.Event<MatchingCompletedEvent>(photonEvent);
						Console.WriteLine("r MatchingCompleted");
						// Connects only if this client is still waiting for a match. A completion
						// that arrives after a cancel or reset leads to a disconnect instead.
						if (_client.MasterService.IsInMatching)
						{
							_client.ConnectToGame(response.GameServerAddress, response.AuthCode);
						}
						else
						{
							Console.WriteLine("Not in matching, can't connect to game server. Disconnecting...");
							_client.DisconnectWithTimeout();
						}
					}
					break;
				case (byte)EventCode.RateUs:
					OnRateUs?.Invoke();
					break;
				case (byte)EventCode.DisconnectAsUserUnavailable:
					// Disconnects with a cause that the client can report.
					Client.DisconnectWithCause(DisconnectCause.UserTemporarilyUnavailable);
					break;
				case (byte) EventCode.AbilityCardAdded:
				{
					var e = DataContract.Event<AbilityCardAddedEvent>(photonEvent);
					OnAbilityCardAdded?.Invoke(e.AbilityIds);
					break;
				}
				default:
					return false;
			}

			return true;
		}

		/// <summary>
		/// No periodic work is needed for the master events.
		/// </summary>
		void IPhotonEventsHandler.HandleUpdate()
		{ }

		/// <summary>
		/// Server UTC time of the announced shutdown, or null when none has been announced since
		/// the last disconnect.
		/// </summary>
		public DateTime? ShutdownServerTime { get; private set; }
		public event TypedEventHandler<MasterService, DateTime?> OnShutdownTimeUpdated;

		#endregion
	}
}
