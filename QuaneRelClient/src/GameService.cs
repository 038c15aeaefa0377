/*
 * Tracks the game-server room for the client: it builds the room and actors on join, charges match
 * costs, mirrors property changes and raises start and round-result events. Initialize subscribes
 * to status changes and registers the service as the game event handler. HandleEnteringGame
 * creates CurrentGame and hooks its start request. TryHandleEvent then routes Photon events: join,
 * leave and property events update the room's player list, and other events that carry an actor
 * number go to CurrentGame. CurrentGame is cleared on disconnect or when the match finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using QuaneRel.Client.Serialization;
using QuaneRel.Common;
using QuaneRel.Db.Model;
using QuaneRel.Db.Model.BuffSettings;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Events.Game;
using QuaneRel.InGame;
using QuaneRel.Operations;
using QuaneRel.Operations.Game;
using OperationCode = QuaneRel.Operations.Game.OperationCode;
using EventCode = ExitGames.Client.Photon.LoadBalancing.EventCode;
using ParameterCode = ExitGames.Client.Photon.LoadBalancing.ParameterCode;

namespace QuaneRel.Client
{
    /// <summary>
    /// Implements Guild.IPhotonEventsHandler so the client can pass Photon events to TryHandleEvent
    /// and forward HandleUpdate calls to the current room.
    /// </summary>
    public class GameService : Guild.IPhotonEventsHandler
    {
        private readonly QuaneRelClient _client;

        public QuaneRelClient Client
        {
            get { return _client; }
        }

        /// <summary>
        /// Only stores the client; Initialize must be called afterwards before any room or status
        /// events reach this service.
        /// </summary>
        internal GameService(QuaneRelClient client)
        {
            if (client == null)
                throw new ArgumentNullException("client");
            _client = client;
        }

        public event Action<MatchResults> OnRoundResultsReceived;
        public event Action OnMatchFinished;

        public event EventHandler<OnGameStartRequestedArgs> OnGameStartRequested;

        public event Action OnGameStarted;

        /// <summary>
        /// True only after matching is done and the room is closed, and until the GameStarted event
        /// marks it started; false whenever there is no room.
        /// </summary>
        public bool IsGameStarting
        {
            get { return CurrentGame != null && !CurrentGame.IsOpen && CurrentGame.IsMatchingDone && !CurrentGame.IsStarted; }
        }

        public bool IsGameStarted
        {
            get { return CurrentGame != null && CurrentGame.IsStarted; }
        }

        /// <summary>
        /// Throws when not on the game server, but returns quietly unless the client is in the
        /// Joined state, so repeated calls send at most one leave request.
        /// </summary>
        public void LeaveGame(bool leaveLobby = true)
        {
            if (_client.Server != QuaneRelClient.ServerConnection.GameServer)
                throw new InvalidOperationException("Not connected to game server");
            if(_client.State != ClientState.Joined) return;
            if (_client.State == ClientState.DisconnectingFromGameserver) return;
            // The state is set before sending so that HandleMatchFinished can tell a deliberate
            // leave from a lost connection.
            _client.State = ClientState.DisconnectingFromGameserver;
            // LeaveLobbyOnNextConnect is set only when OpCustom reports the operation as sent and
            // the caller asked to leave the lobby.
            if (_client.OpCustom(OperationCode.CustomLeaveGame, true) && leaveLobby)
            {
                _client.LeaveLobbyOnNextConnect = true;
            }
        }

        /// <summary>
        /// Allowed only in a started Tutorial game; otherwise it throws instead of sending the
        /// request.
        /// </summary>
        public void AllowTutorialBotAttack()
        {
            if (_client.Server != QuaneRelClient.ServerConnection.GameServer)
                throw new InvalidOperationException("Not connected to game server");
            if (CurrentGame == null || !CurrentGame.IsStarted || CurrentGame.GameType != GameMode.Tutorial)
                throw new InvalidOperationException();

            _client.OpCustom(OperationCode.TutorialAllowBotAttack, true);
        }

        public void AllowTutorialBotMovement()
        {
            if (_client.Server != QuaneRelClient.ServerConnection.GameServer)
                throw new InvalidOperationException("Not connected to game server");
            if (CurrentGame == null || !CurrentGame.IsStarted || CurrentGame.GameType != GameMode.Tutorial)
                throw new InvalidOperationException();

            _client.OpCustom(OperationCode.TutorialAllowBotMovement, true);
        }

        /// <summary>
        /// Reports the local loading progress to the server with StartReady; it is rejected until
        /// the room's matching is done.
        /// </summary>
        public void ConfirmGameStart(byte loadingPercent)
        {
            if (_client.Server != QuaneRelClient.ServerConnection.GameServer)
                throw new InvalidOperationException("Not connected to game server");
            if (!CurrentGame.IsMatchingDone)
                throw new InvalidOperationException("Matching was not done yet!");
            _client.OpCustom(OperationCode.StartReady, new StartReadyRequest() { LoadingPercent = loadingPercent }, true);
        }

        /// <summary>
        /// Both hooks are needed: the status handler clears the room on disconnect, and the
        /// registration routes game events to TryHandleEvent.
        /// </summary>
        internal void Initialize()
        {
            this._client.OnStatusChangedHandler += _client_OnStatusChangedHandler;
            _client.RegisterEventHandler(this, QuaneRelClient.RegisterHandlerType.Game);
        }

        /// <summary>
        /// Only Disconnect is acted on; other status codes leave CurrentGame untouched.
        /// </summary>
        private void _client_OnStatusChangedHandler(object sender, ValueChangedEventArgs<StatusCode> e)
        {
            switch (e.Value)
            {
                case StatusCode.Disconnect:
                {
                    CurrentGame = null;
                    break;
                }
            }
        }

        /// <summary>
        /// Called with the join response. CurrentGame is assigned first because CreatePlayer and
        /// ReadoutProperties both read it.
        /// </summary>
        internal void HandleEnteringGame(Lite.Operations.JoinResponse r)
        {
            var game = new QuaneRelGame(_client);
            game.OnStartRequested += Game_OnStartRequested;
            CurrentGame = game;
            game.StorePlayer(this.CreatePlayer(r.ActorNr, true, null));

            var actorProperties = r.CurrentActorProperties;
            var gameProperties = r.CurrentGameProperties;

            // Passing target actor 0 makes ReadoutProperties treat actorProperties as a map keyed
            // by actor number and create any actors it does not know yet.
            this.ReadoutProperties(gameProperties, actorProperties, 0);

            int warmup, goldCost, jaspersCost;
            var now = _client.ServerUtcNow;
            // Costs are computed at the current server time. The warmup value is then taken from
            // the precise potion count and clamped at zero, so 3 potions with a warmup of 5 leaves
            // 0.
            _client.StaticData.GameBalance.CalculateMatchCosts(_client.StaticData, _client.User, now, out warmup, out goldCost, out jaspersCost);

            this._client.User.DbEntity.SetPotions(Math.Max(this._client.User.DbEntity.GetPotionsPrecise(now) - warmup, 0), now);
            // The gold and jasper costs are passed as negative deltas to deduct them.
            this._client.MasterService.CurrenciesService.ChangeCurrencies(-goldCost, -jaspersCost);
        }

        /// <summary>
        /// lostConnection is true whenever the client did not go through LeaveGame. Only in that
        /// case is OnMatchFinished raised and a reconnect started. The room is cleared in both
        /// cases.
        /// </summary>
        internal void HandleMatchFinished()
        {
            bool lostConnection = _client.State != ClientState.DisconnectingFromGameserver;

            if (lostConnection)
            {
                var handler = OnMatchFinished;
                if (handler != null)
                    handler();
            }

            this.CurrentGame = null;

            if (lostConnection)
            {
                _client.DisconnectToReconnect();
            }
        }

        #region Photon Implementation

        /// <summary>
        /// If the actor number already exists in the room, it logs an error and returns the
        /// existing actor without applying the new properties. Otherwise it creates a local or
        /// remote actor, caches the properties and stores it when a room exists.
        /// </summary>
        protected internal QuaneRelRoomActor CreatePlayer(int actorNumber, bool isLocal,
            Dictionary<object, object> actorProperties)
        {
            QuaneRelRoomActor player = null;

            if (CurrentGame != null)
                player = (QuaneRelRoomActor)CurrentGame.GetPlayer(actorNumber);

            if (player == null)
            {
                player = isLocal ? new QuaneRelRoomLocalActor(actorNumber, _client) : new QuaneRelRoomActor(actorNumber, _client);
                player.CacheProperties(actorProperties);
                if (CurrentGame != null)
                    CurrentGame.StorePlayer(player);
            }
            else
            {
                _client.DebugReturn(DebugLevel.ERROR, "Player already listed: " + actorNumber);
            }

            return player;
        }

        /// <summary>
        /// Game properties go to the room. Actor properties come either for one target actor or as
        /// a map of actor number to property set.
        /// </summary>
        private void ReadoutProperties(Dictionary<object, object> gameProperties, Dictionary<object, object> actorProperties, int targetActorNr)
        {
            if (gameProperties != null)
            {
                CurrentGame.CacheProperties(gameProperties);
            }

            // update of all actors
            if (actorProperties != null && actorProperties.Count > 0)
            {
                // With target 4, a payload of {4: {...}} is unwrapped to the inner set; a flat
                // payload is applied as is. An unknown target is ignored.
                if (targetActorNr > 0) 
                {
                    // we have a single entry in the actorProperties with one property-set. update that actor
                    var target = CurrentGame.GetPlayer(targetActorNr);
                    if (target != null)
                    {
                        Dictionary<object, object> uProps = actorProperties;
                        if (actorProperties.ContainsKey(targetActorNr))
                            // unwrap if theId is a wrapped key
                            uProps = ((Dictionary<object, object>)actorProperties[targetActorNr]);
                        target.CacheProperties(uProps);
                    }
                }
                else
                {
                    // we have a list of key-values. each key is wrapped and the value is a property-set. update those actors
                    foreach (var key in actorProperties.Keys)
                    {
                        // Keys are expected to be boxed ints; any other key type makes this cast
                        // throw.
                        int actorNr = (int)key;
                        var properties = (Dictionary<object, object>)actorProperties[key];
                        var actor = CurrentGame.GetPlayer(actorNr);
                        if (actor == null)
                        {
                            // Actors first seen in a property map are created here rather than
                            // ignored.
                            actor = CreatePlayer(actorNr, false, properties);
                            CurrentGame.StorePlayer(actor);
                        }
                        else
                        {
                            actor.CacheProperties(properties);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Null when no room exists. It is set by HandleEnteringGame and cleared on disconnect and
        /// on match finish.
        /// </summary>
        public QuaneRelGame CurrentGame { get; private set; }

        /// <summary>
        /// Returns false only for unrecognised codes without an ActorNr parameter, so other
        /// registered handlers can try them. Every other path reports the event as handled.
        /// </summary>
        bool Guild.IPhotonEventsHandler.TryHandleEvent(EventData photonEvent)
        {
            switch (photonEvent.Code)
            {
                case (byte)Events.Game.EventCode.GameStarted:
                {
                    // The room is marked started before handlers run, so IsGameStarted is already
                    // true inside OnGameStarted.
                    CurrentGame.OnStarted();
                    var handler = OnGameStarted;
                    if (handler != null)
                        handler();
                    break;
                }
                case (byte)Events.Game.EventCode.RoundResultsEvent:
                {
                    var handler = OnRoundResultsReceived;
                    // The results are deserialised even when nobody is subscribed.
                    var results = DataContract.Event<RoundResultsEvent>(photonEvent).Results;
                    if (handler != null)
                        handler(results);
                    break;
                }

                // When another actor joins, only that actor is added. When the join is our own,
                // the actor list in the event fills in everyone already present.
                case EventCode.Join:
                {
                    // Find out who the actor is
                    int actorNumber = (int)photonEvent[ParameterCode.ActorNr];

                    int localPlayerNumber = CurrentGame.LocalPlayer.ID;

                    var actorProperties = (Dictionary<object, object>)photonEvent[ParameterCode.PlayerProperties];
                    // If the player joined our room after we were already here.
                    if (localPlayerNumber != actorNumber)
                    {
                        var newPlayer = CreatePlayer(actorNumber, false, actorProperties);
                        CurrentGame.StorePlayer(newPlayer);
                        break;
                    }

                    // If we joined an existing room then create all the instances of 
                    // already existing players and put them into the room's player list.
                    int[] actorsInRoom = (int[])photonEvent[ParameterCode.ActorList];
                    for (int i = 0; i < actorsInRoom.Length; ++i)
                    {
                        int number = actorsInRoom[i];
                        // Make sure we don't add ourselves since we were already added
                        // earlier when we called CreatePlayer for creating the local player!
                        if (localPlayerNumber != number && !CurrentGame.PlayersDictionary.ContainsKey(number))
                        {
                            var x = CreatePlayer(number, false, null);
                            CurrentGame.StorePlayer(x);
                        }
                    }
                    break;
                }
                // A player left the current room
                case EventCode.Leave:
                {
                    int actorNumber = (int)photonEvent[ParameterCode.ActorNr];
                    CurrentGame.RemovePlayer(actorNumber);
                    break;
                }
                
                // game or actor properties were changed
                case EventCode.PropertiesChanged:
                {
                    // Stays 0 when the event carries no target, which routes the properties to the
                    // room instead of an actor.
                    var targetActorNr = 0;
                    if (photonEvent.Parameters.ContainsKey(ParameterCode.TargetActorNr))
                    {
                        targetActorNr = (int)photonEvent[ParameterCode.TargetActorNr];
                    }
                    var properties = (Dictionary<object, object>)photonEvent[ParameterCode.Properties];

                    // for properties set by the server, the target is 0
                    if (targetActorNr > 0)
                    {
                        this.ReadoutProperties(null, properties, targetActorNr);
                    }
                    else
                    {
                        this.ReadoutProperties(properties, null, 0);
                    }

                    break;
                }
                default:
                {
                    // Events carrying an actor number are delegated to the room. With no room,
                    // they are only logged but still count as handled.
                    if (photonEvent.Parameters.ContainsKey(ParameterCode.ActorNr))
                    {
                        if (CurrentGame == null)
                        {
                            Console.WriteLine("Unhandled event - no room: " + photonEvent);
                        }
                        else
                            CurrentGame.TryHandleEvent(photonEvent);
                    }
                    else
                        return false;
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// Forwards updates only while a room exists; the null-conditional makes this a no-op
        /// otherwise.
        /// </summary>
        void Guild.IPhotonEventsHandler.HandleUpdate()
        {
            ((QuaneRel.Client.Guild.IPhotonEventsHandler) CurrentGame)?.HandleUpdate();
        }

        #endregion Photon Implementation

        /// <summary>
        /// Collects what the match needs before start. It takes the distinct abilities selected by
        /// any player, resolved through static data. A visitor, seeded with the reusable buff sets,
        /// walks the abilities' Normal settings, every power-up and each player's class buffs. The
        /// buffs gathered by the visitor are passed on with the abilities.
        /// </summary>
        private void Game_OnStartRequested()
        {
            // Indexing Abilities by id requires every selected ability id to exist in static data.
            var allAbilities = CurrentGame.Players.OfType<QuaneRelRoomActor>().SelectMany(p => p.Info.SelectedAbilities).Distinct().Select(
                id => _client.StaticData.Abilities[id]).ToArray();
            var bv = new StoreToListEffectTraverseVisitor(
                _client.StaticData.ReusableBuffs.ToDictionary(x => x.Key, x => x.Value.Buffs));
            foreach (var complexAbilitySettingses in allAbilities)
            {
                complexAbilitySettingses?.Normal?.TraverseRecursively(bv);
            }
            // All power-ups are traversed, whether or not players use them, because any may appear
            // during the match.
            foreach (var powerUpBuffSettingse in _client.StaticData.PowerUps.Values)
            {
                ((BasicBuffSettings)powerUpBuffSettingse)?.TraverseRecursively(bv);
            }

            foreach (var buffSettingse in CurrentGame.Players.OfType<QuaneRelRoomActor>().SelectMany(p => p.Info.Character.Class.Buffs).Distinct())
            {
                buffSettingse?.TraverseRecursively(bv);
            }

            var allBuffs = bv.Buffs.ToArray();
            OnGameStartRequested?.Invoke(this, new OnGameStartRequestedArgs(allAbilities, allBuffs));
        }

        /// <summary>
        /// Carries the collected ability and buff arrays to OnGameStartRequested subscribers; both
        /// are set once in the constructor.
        /// </summary>
        public class OnGameStartRequestedArgs : EventArgs
        {
            public ComplexAbilitySettings[] AllAbilities { get; }
            public BasicBuffSettings[] AllBuffs { get; }

            public OnGameStartRequestedArgs(ComplexAbilitySettings[] allAbilities, BasicBuffSettings[] allBuffs)
            {
                AllAbilities = allAbilities;
                AllBuffs = allBuffs;
            }
        }
    }
}
