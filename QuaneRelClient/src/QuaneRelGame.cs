/*
 * Represents a game room on the client, turning incoming Photon events into typed C# events and
 * caching room properties into strongly typed fields. TryHandleEvent dispatches by event code.
 * Flag, loot, castle defense, PTK round and player swap events are handled here; any other code
 * goes first to the control area service and then to the base Room. CacheProperties copies known
 * property keys and raises OnStartRequested once matching switches to done. OnStarted starts the
 * stopwatch that IsStarted, IsMatchTimeout and MatchEndTimer read, and a PTK round start restarts
 * it; castle defense rounds are tracked through nexus respawns hooked in OnStarted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using QuaneRel.Client.Guild;
using QuaneRel.Client.Serialization;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Events.Game;
using QuaneRel.InGame;
using QuaneRel.Shared;
using Debug = UnityEngine.Debug;

namespace QuaneRel.Client
{
    /// <summary>
    /// Room specialization whose state is filled from property updates and game events; the
    /// constructor is protected internal, so instances are created inside the client assembly or by
    /// subclasses.
    /// </summary>
    public class QuaneRelGame : Room
    {
        /// <summary>
        /// Null until OnStarted or the first PTK round start; its elapsed time feeds IsStarted,
        /// IsMatchTimeout and MatchEndTimer.
        /// </summary>
        private Stopwatch _startedAt;

        /// <summary>
        /// Returns all the players from the same team or NULL in case there is no user assigned yet..
        /// </summary>
        /// <returns></returns>
        public IEnumerable<QuaneRelRoomActor> Teammates
        {
            get
            {
                // The query is lazy: LocalPlayer.TeamId and each actor's IsInGame are read when
                // the sequence is enumerated, so actors swapped out through HandlePlayerSwapped
                // drop out of later enumerations.
                return LocalPlayer == null
                    ? null
                    : PlayersDictionary.Select(p => (QuaneRelRoomActor) p.Value)
                        .Where(p => !p.IsLocal && p.IsInGame && p.TeamId == LocalPlayer.TeamId);
            }
        }

        protected internal override bool TryHandleEvent(EventData photonEvent)
        {
            // Handled codes return true after raising their event; the castle defense and PTK
            // cases also update room state before notifying.
            var evCode = photonEvent.Code;
            switch (evCode)
            {
                    case (byte)Events.Game.EventCode.Flag:
                    OnFlagEvent?.Invoke(photonEvent.Event<FlagEvent>());
                    break;
                    case (byte)Events.Game.EventCode.LootableObjectSpawned:
                    OnLootableObjectSpawned?.Invoke(photonEvent.Event<LootableObjectSpawnedEvent>());
                    break;
                    case (byte)Events.Game.EventCode.LootableObjectRemoved:
                    OnLootableObjectRemoved?.Invoke(photonEvent.Event<LootableObjectRemovedEvent>());
                    break;
                case (byte)Events.Game.EventCode.CastleDefenseRoundEnd:
                    var ev = photonEvent.Event<CastleDefenseRoundEndEvent>();
                    // Stored before raising, so OnCastleDefenseRoundEnded handlers already see the
                    // new counts through GetOppositeNexusesDestroyed.
                    _teamToOppositeNexusesDestroyed = ev.RoundResults.TeamToOppositeNexusesDestroyed;
                    OnCastleDefenseRoundEnded.Raise(this, ev);
                    break;
                
                case (byte)Events.Game.EventCode.TeamPTKRoundState:
                    // Kept so later readers can check the latest round state without subscribing
                    // to the event.
                    LastPtkRoundEvent = photonEvent.Event<TeamPTKEvent>();
                    // Only a round start resets timing: RoundTime takes the event timer and the
                    // stopwatch restarts, so MatchEndTimer counts down from the new round's
                    // length.
                    if (LastPtkRoundEvent.RoundBegins)
                    {
                        this.RoundTime = LastPtkRoundEvent.Timer;
                        if (_startedAt != null)
                            _startedAt.RestartWatch();
                        else
                            _startedAt = Stopwatch.StartNew();
                    }

                    OnTeamPTKRoundStateChanged?.Raise(this, LastPtkRoundEvent);
                    break;
                
                case (byte)Events.Game.EventCode.PlayerSwapped:
                    var swappEvent = photonEvent.Event<PlayerSwapped>();
                    HandlePlayerSwapped(swappEvent.WasActorId, swappEvent.NewActorId);
                    break;
                default:
                    // Unclaimed codes go to the control area service first; the base Room sees
                    // only those the service declines, and its result is returned as is.
                    return ((IPhotonEventsHandler)ControlAreaService).TryHandleEvent(photonEvent) || base.TryHandleEvent(photonEvent);
            }

            return true;
        }

        /// <summary>
        /// Occurs when the room's already in game and one of the players' flag is over.
        /// </summary>
        public event Action<FlagEvent> OnFlagEvent;

        public event Action<LootableObjectSpawnedEvent> OnLootableObjectSpawned;
        public event Action<LootableObjectRemovedEvent> OnLootableObjectRemoved;
        
        public event TypedEventHandler<QuaneRelGame, CastleDefenseRoundStartedArgs> OnCastleDefenseRoundStarted;

        public event TypedEventHandler<QuaneRelGame, CastleDefenseRoundEndEvent> OnCastleDefenseRoundEnded;

        /// <summary>
        /// How much towers did team <paramref name="team"/> destroyed during 
        /// Castle Defense matches. It is filled up as soon as relevant round is completed and it is
        /// a little bit notable information.
        ///
        /// 0 means either this event has not been raised yet or team had all other nexuses protected.
        /// </summary>
        /// <param name="team"></param>
        /// <returns></returns>
        public int GetOppositeNexusesDestroyed(byte team)
        {
            // Out-of-range teams yield 0 instead of throwing; with the initial three-slot array,
            // team 5 returns 0 while team 2 reads the stored count.
            if (team >= _teamToOppositeNexusesDestroyed.Length)
                return 0;

            return _teamToOppositeNexusesDestroyed[team];
        }

        public event TypedEventHandler<QuaneRelGame, TeamPTKEvent> OnTeamPTKRoundStateChanged;

        public TeamPTKEvent LastPtkRoundEvent { get; private set; }

        /// <summary>
        /// Compares elapsed milliseconds with MatchTime, so MatchTime is taken to be in
        /// milliseconds; before the start this is false.
        /// </summary>
        public bool IsMatchTimeout => IsStarted && _startedAt.ElapsedMilliseconds > MatchTime;

        public bool IsStarted => _startedAt != null;

        public GameMode GameType { get; private set; }
        public string Name { get; private set; }
        public string MapName { get; private set; }
        public IList<TeamBase> TeamBases { get; private set; }
        public int MatchTime { get; private set; }
        public int RoundTime { get; private set; }
        public bool IsRoundsMode { get; private set; }
        [Obsolete("Use MatchingDescriminator", true)]
        public int HitsDescriminator => MatchingDescriminator;
        public int MatchingDescriminator { get; private set; }

        public int MatchEndTimer
        {
            // Round length is used only in rounds mode with a positive RoundTime; for example
            // RoundTime 60000 with 15000 ms elapsed gives 45000, otherwise MatchTime is the
            // period.
            get { return ComputeTimeLeft(IsRoundsMode && RoundTime > 0 ? RoundTime : MatchTime); }
        }

        int ComputeTimeLeft(int periodTime)
        {
            // Before the stopwatch exists the full period is reported; afterwards the result is
            // clamped at 0, so 70000 ms elapsed on a 60000 period gives 0.
            if (!IsStarted) return periodTime;

            return Math.Max(0, periodTime - (int) _startedAt.ElapsedMilliseconds);
        }

        public GameRoomControlAreaService ControlAreaService { get; }

        protected internal override void CacheProperties(Dictionary<object, object> propertiesToCache)
        {
            // Null or empty updates return early, so neither OnPropertiesReceived nor
            // OnStartRequested fires for them.
            if (propertiesToCache == null || propertiesToCache.Count == 0)
                return;

            // Captured before any key is applied, so the start request below fires only on the
            // update that flips IsMatchingDone from false to true.
            bool startGameNow = !IsMatchingDone;
            base.CacheProperties(propertiesToCache);

            if (propertiesToCache.ContainsKey(GameRoomPropertyKeys.MatchTime))
            {
                // These are unboxing casts, so each value must be boxed as exactly the cast type;
                // a value of another type throws InvalidCastException.
                MatchTime = (int)propertiesToCache[GameRoomPropertyKeys.MatchTime];
                Debug.Log($"Properties received, match time: {MatchTime}");
            }

            if (propertiesToCache.ContainsKey(GameRoomPropertyKeys.IsRoundsMode))
            {
                IsRoundsMode = (bool)propertiesToCache[GameRoomPropertyKeys.IsRoundsMode];
                Debug.Log($"Properties received, game with Rounds: {IsRoundsMode}");
            }

            if (propertiesToCache.ContainsKey(GameRoomPropertyKeys.MatchingDecriminator))
            {
                MatchingDescriminator = (int)propertiesToCache[GameRoomPropertyKeys.MatchingDecriminator];
                Debug.Log($"Properties received, MD: {MatchingDescriminator}");
            }

            if (propertiesToCache.ContainsKey(GameRoomPropertyKeys.GameType))
            {
                // The game type arrives boxed as a byte, so it is unboxed to byte before
                // converting to GameMode.
                GameType = (GameMode)(byte)propertiesToCache[GameRoomPropertyKeys.GameType];
                Debug.Log($"Properties received, game type: {GameType}");
            }

            if (propertiesToCache.ContainsKey(GameRoomPropertyKeys.MapName))
            {
                MapName = (string)propertiesToCache[GameRoomPropertyKeys.MapName];
                Debug.Log($"Properties received, map name: {MapName}");
            }

            if (propertiesToCache.ContainsKey(GameRoomPropertyKeys.TeamBases))
            {
                // Rebuilt from scratch with one slot per DuelTeam value and indexed by each base's
                // team, so teams missing from the update stay null and earlier bases are dropped.
                TeamBases = new TeamBase[Enum.GetValues(typeof(DuelTeam)).Length];
                foreach (TeamBase base_ in (TeamBase[])propertiesToCache[GameRoomPropertyKeys.TeamBases])
                    TeamBases[(int)base_.Team] = new TeamBase(base_.Team, base_.Position, base_.Radius);
                Debug.Log($"Properties received, team bases: {TeamBases.Count}");
            }

            // GameType is applied earlier in this same call, so a batch carrying both keys is
            // checked against its own game type; non-team modes leave GuildBattleUsers unchanged.
            if (propertiesToCache.ContainsKey(GameRoomPropertyKeys.GuildBattleUsers) && GameType.IsTeam())
            {
                GuildBattleUsers = new ReadOnlyCollection<User.PublishedInfo>((User.PublishedInfo[])propertiesToCache[GameRoomPropertyKeys.GuildBattleUsers]);
                Debug.Log($"Properties received, guild battle users: {GuildBattleUsers.Count}");
            }

            if (propertiesToCache.ContainsKey(GameRoomPropertyKeys.GameIsStartingNow))
            {
                IsMatchingDone = (bool)propertiesToCache[GameRoomPropertyKeys.GameIsStartingNow];
                Debug.Log($"Properties received, is matching done: {IsMatchingDone}");
            }

            if (propertiesToCache.ContainsKey(GameRoomPropertyKeys.Id))
            {
                Name = (string)propertiesToCache[GameRoomPropertyKeys.Id];
                Debug.Log($"Properties received, room id: {Name}");
            }

            // Raised after every non-empty update, before the possible start request.
            OnPropertiesReceived?.Invoke();

            if (startGameNow && IsMatchingDone)
            {
                OnStartRequested?.Invoke();
                Debug.Log($"Game start request with players: {PlayerCount}, is open: {IsOpen}");
            }
        }

        public event TypedEventHandler<int, int> OnPlayerSwapped;
        /// <summary>
        /// Marks the leaving actor as out of game and the replacing one as in game, which Teammates
        /// then reflects.
        /// </summary>
        private void HandlePlayerSwapped(int actorOld, int actorNew)
        {
            if (!PlayersDictionary.ContainsKey(actorOld))
            {
                Console.WriteLine($"DEBUG: old player is not presented in game, old : {actorOld}, new: {actorNew}");
            } else
                ((QuaneRelRoomActor)PlayersDictionary[actorOld]).IsInGame = false;

            // If the new actor is unknown, the old one stays marked out of game and
            // OnPlayerSwapped is not raised.
            if (!PlayersDictionary.ContainsKey(actorNew))
            {
                Console.WriteLine($"ERROR: actorNew player is not presented in game, old : {actorOld}, new: {actorNew}");
                return;
            } else
                ((QuaneRelRoomActor)PlayersDictionary[actorNew]).IsInGame = true;

            OnPlayerSwapped?.Invoke(actorOld, actorNew);
        }

        /// <summary>
        /// Hides the base property with a cast, which throws InvalidCastException if the base local
        /// player is a different actor type.
        /// </summary>
        public new QuaneRelRoomLocalActor LocalPlayer => (QuaneRelRoomLocalActor)base.LocalPlayer;

        /// <summary>
        /// Will be NULL for all the rooms except the guild battles.. Current (client side)
        /// user does not occur in this list as he has a dedicated <see cref="Client.LocalUser"/> instance.
        /// </summary>
        public ReadOnlyCollection<User.PublishedInfo> GuildBattleUsers { get; private set; }

        public event Action OnStartRequested;

        public event Action OnPropertiesReceived;

        public bool IsMatchingDone { get; protected set; }

        /// <summary>
        /// Hooks nexus respawns for castle defense, then starts the match stopwatch, replacing any
        /// stopwatch an earlier PTK round event created.
        /// </summary>
        internal void OnStarted()
        {
            var client = Client;

            if(GameType == GameMode.CastleDefense)
            {
                foreach(QuaneRelRoomActor localP in PlayersDictionary.Values)
                {
                    // Nexus actors are recognised by the static class name of their character;
                    // each one gets a respawn handler that marks the start of a new castle defense
                    // round.
                    if (client.StaticData.Classes[localP.Info.Character.ClassId].Name == "NexusStructure")
                    {
                        localP.OnRespawned += (_) => { HandleNexusRespawned(localP); };
                    }
                }
            }

            Console.WriteLine($"Game {GameType} is started with players: {PlayerCount}, is open: {IsOpen}");
            _startedAt = Stopwatch.StartNew();
        }

        public struct CastleDefenseRoundStartedArgs
        {
            public QuaneRelRoomActor Nexus { get; }

            public CastleDefenseRoundStartedArgs(QuaneRelRoomActor nexus)
            {
                Nexus = nexus;
            }
        }

        public QuaneRelRoomActor CurrentCastleDefenseRoundNexus { get; private set; }

        void HandleNexusRespawned(QuaneRelRoomActor sender)
        {
            // Stored before raising, so handlers can read CurrentCastleDefenseRoundNexus as well
            // as the event args.
            CurrentCastleDefenseRoundNexus = sender;
            OnCastleDefenseRoundStarted.Raise(this, new CastleDefenseRoundStartedArgs(sender));
        }

        /// <summary>
        /// Starts with three zeroed slots and is replaced wholesale by each round-end event, so its
        /// length follows the results that event carries.
        /// </summary>
        int[] _teamToOppositeNexusesDestroyed = new int[3];

        protected internal QuaneRelGame(QuaneRelClient client) : base(client)
        {
            // Created once per room; TryHandleEvent forwards unclaimed events to it.
            ControlAreaService = new GameRoomControlAreaService();
        }
    }
}
