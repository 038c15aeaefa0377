/*
 * Tracks the user's tournament position and the current tournament state, and sends requests that
 * read the leaderboard top and collect rewards. Position and state are set from the authenticate
 * response and later replaced by server events, and each change raises OnUserPositionUpdated.
 * Requests return an operation result at once; if sending fails, that result is already complete.
 * Otherwise a handler added to the client's response queue for that operation code fills it when
 * the reply is handled. Rewards are read from the user object, and a successful collection marks
 * the collected parts on that same object.
 */
using System;
using System.Linq;
using ExitGames.Client.Photon;
using JetBrains.Annotations;
using QuaneRel.Client.Guild;
using QuaneRel.Client.Serialization;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Events.Master;
using QuaneRel.MasterServer.Tournament;
using QuaneRel.Operations.Master;
using QuaneRel.Shared;

namespace QuaneRel.Client.Tournaments
{
    public class TournamentService : IPhotonEventsHandler
    {
        private readonly QuaneRelClient _client;

        public QuaneRelClient Client => _client;

        public TournamentUserPosition UserPosition { get; private set; }
        
        public TournamentState Current { get; private set; }

        public event TypedEventHandler<TournamentService, TournamentUserPosition> OnUserPositionUpdated;
        
        [UsedImplicitly]
        public event TypedEventHandler<TournamentService, TournamentRestartedEventArgs> OnTournamentRestarted;

        /// <summary>
        /// Read from the user on every access, so it reflects whatever array the user holds at the
        /// time.
        /// </summary>
        public UserTournamentNewRewards[] Rewards => _client.User.TournamentRewards;

        /// <summary>
        /// Builds a new filtered array on each access.
        /// </summary>
        public UserTournamentNewRewards[] CollectableRewards => Rewards.Where(r => r.IsCollectable).ToArray();

        internal TournamentService(QuaneRelClient client)
        {
            if (client == null) { throw new ArgumentNullException(nameof(client)); }
            
            _client = client;
            _client.MasterService.OnProcessingMasterAuthenticateResponse += client_OnProcessingMasterAuthenticateResponse;
        }

        /// <summary>
        /// Position and state are replaced together on authenticate, and the position event is
        /// raised once.
        /// </summary>
        private void client_OnProcessingMasterAuthenticateResponse(
            QuaneRelClient sender, AuthenticateResponse args)
        {
            UserPosition = args.TournamentPosition;
            Current = args.TournamentState;
            
            OnUserPositionUpdated.Raise(this, UserPosition);
        }

        /// <summary>
        /// Throws unless connected to the master server. When the request cannot be sent, the
        /// returned result already holds null.
        /// </summary>
        public IOperationResult<GetTournamentTopResponse> RequestTop()
        {

            if (_client.Server != QuaneRelClient.ServerConnection.MasterServer)
            {
                throw new InvalidOperationException("Not connected to master server");
            }

            if (!_client.OpCustom(OperationCode.GetTournamentTop, encrypt: true))
            {
                return new OperationResult<GetTournamentTopResponse>((GetTournamentTopResponse)null);
            }

            var result = new OperationResult<GetTournamentTopResponse>();
            // Added after the send. It sets the result to null for a non-zero return code,
            // otherwise to the response configured against the static data.
            this._client.ResponsesHandlingQueue[OperationCode.GetTournamentTop] += rr =>
            {
                if (rr.ReturnCode != 0)
                {
                    result.Result = null;
                }
                else
                {
                    var r = DataContract.Response<GetTournamentTopResponse>(rr.Parameters);
                    r.Configure(_client.StaticData);
                    result.Result = r;
                }
            };
            return result;
        }

        /// <summary>
        /// Requests every part that is still uncollected and has something in it. For example,
        /// global is requested only when GlobalRewardCollected is false and GlobalReward is set,
        /// and a first-place bonus only when its gold is non-zero. Parts already collected or empty
        /// are sent as false.
        /// </summary>
        public IOperationResult<bool> Collect(UserTournamentNewRewards rewards)
        {
            if (rewards == null) { throw new ArgumentNullException(nameof(rewards)); }

            var photonReward = rewards;
            var global = !rewards.GlobalRewardCollected && rewards.GlobalReward != null;
            var guild = !rewards.GuildRewardCollected && rewards.GuildReward != null;
            var league = !rewards.LeagueRewardCollected && rewards.HasLeagueRewardOrPromotionBonus;
            var guildLeague = !rewards.GuildLeagueRewardCollected && rewards.HasGuildLeagueRewardOrPromotionBonus;
            var cla = !rewards.ClassRewardCollected && rewards.ClassReward != null;
            var leagueFirstPlace = !rewards.LeagueFirstPlaceBonusCollected && rewards.LeagueFirstPlaceBonusGold != 0;
            var guildLeagueFirstPlace = !rewards.GuildLeagueFirstPlaceBonusCollected && rewards.GuildLeagueFirstPlaceBonusGold != 0;
            
            // Arguments follow the overload's parameter order, with class second and guild third.
            return Collect(photonReward, global, cla, guild, league, guildLeague, leagueFirstPlace, guildLeagueFirstPlace);
        }

        /// <summary>
        /// Sends the chosen flags together with the reward id; the result is false at once if the
        /// request cannot be sent.
        /// </summary>
        public IOperationResult<bool> Collect(
            UserTournamentNewRewards rewards, 
            bool global, bool @class, 
            bool guild, bool league, 
            bool guildLeague,
            bool leagueFirstPlace,
            bool guildLeagueFirstPlace)
        {
            if (rewards == null) { throw new ArgumentNullException(nameof(rewards)); }

            if (_client.Server != QuaneRelClient.ServerConnection.MasterServer)
            {
                throw new InvalidOperationException("Not connected to master server");
            }
            
            if (!_client.OpCustom(OperationCode.CollectTournamentReward,
                new CollectTournamentRewardRequest
                {
                    RewardsId = rewards.Id,
                    Class = @class,
                    Global = global,
                    Guild = guild,
                    League = league,
                    GuildLeague = guildLeague,
                    LeagueFirstPlace = leagueFirstPlace,
                    GuildLeagueFirstPlace = guildLeagueFirstPlace
                },
                encrypt: true))
            {
                return new OperationResult<bool>(false);
            }

            var r = new OperationResult<bool>();
            _client.ResponsesHandlingQueue[OperationCode.CollectTournamentReward] += rr =>
            {
                // On a zero return code, only the flags sent as true are marked collected on the
                // passed rewards object; for example, global true and guild false marks only
                // GlobalRewardCollected. A failed reply changes nothing and sets the result to
                // false.
                var s = rr.ReturnCode == 0;
                if (s)
                {
                    if (global)
                    {
                        rewards.GlobalRewardCollected = true;
                    }
                    
                    if (@class)
                    {
                        rewards.ClassRewardCollected = true;
                    }
                    
                    if (guild)
                    {
                        rewards.GuildRewardCollected = true;
                    }

                    if (league)
                    {
                        rewards.LeagueRewardCollected = true;
                    }

                    if (guildLeague)
                    {
                        rewards.GuildLeagueRewardCollected = true;
                    }

                    if (leagueFirstPlace)
                    {
                        rewards.LeagueFirstPlaceBonusCollected = true;
                    }

                    if (guildLeagueFirstPlace)
                    {
                        rewards.GuildLeagueFirstPlaceBonusCollected = true;
                    }
                }
                
                r.Result = s;
            };
            return r;
        }

        /// <summary>
        /// Payload of OnTournamentRestarted: the new state, the id of the state that ended, and the
        /// user's rewards tied to that ended tournament.
        /// </summary>
        public struct TournamentRestartedEventArgs
        {
            public TournamentState NewTournamentState { get; }
            public int PreviousTournamentStateId { get; }
            
            public UserTournamentNewRewards[] Rewards { get; }

            public TournamentRestartedEventArgs(
                TournamentState newTournamentState, 
                int previousTournamentStateId, 
                UserTournamentNewRewards[] rewards)
            {
                NewTournamentState = newTournamentState;
                PreviousTournamentStateId = previousTournamentStateId;
                Rewards = rewards;
            }

            public override string ToString()
            {
                // On this struct, base.ToString() gives the type name; the new state id and reward
                // count are appended after it.
                return base.ToString() + " " + NewTournamentState.Id + ", rewards: " + Rewards.Length;
            }
        }

        /// <summary>
        /// Compares the raw byte code with the cast event codes and returns true only for the two
        /// handled here.
        /// </summary>
        bool IPhotonEventsHandler.TryHandleEvent(EventData photonEvent)
        {
            var c = photonEvent.Code;
            switch (c)
            {
                case (byte) EventCode.TournamentUserPosition:
                {
                    var event_ = DataContract.Event<TournamentUserPositionEvent>(photonEvent);
                    UserPosition = event_.Position;
                    OnUserPositionUpdated.Raise(this, UserPosition);
                    break;
                }
                case (byte) EventCode.TournamentRestarted:
                {
                    var event_ = DataContract.Event<TournamentRestartedEvent>(photonEvent);
                    // Position and state are stored before any handler runs, so restart handlers
                    // already read the new values.
                    UserPosition = event_.CurrentPosition;
                    Current = event_.CurrentState;

                    try
                    {
                        // Rewards for the args are chosen by the previous state id from those the
                        // user holds at this moment.
                        OnTournamentRestarted.Raise(
                            this,
                            new TournamentRestartedEventArgs(
                                Current,
                                event_.PreviousStateId,
                                Rewards.Where(r => r.Tournament.Id == event_.PreviousStateId).ToArray()));
                    }
                    finally
                    {
                        // Placed in finally so the position event is still raised if a restart
                        // handler throws; that exception then continues upward.
                        OnUserPositionUpdated.Raise(this, UserPosition);
                    }

                    break;
                }
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Does no per-update work; all changes come from events and replies.
        /// </summary>
        void IPhotonEventsHandler.HandleUpdate()
        {
        }
    }
}
