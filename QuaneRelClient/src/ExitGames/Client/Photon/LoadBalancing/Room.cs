using System;
using System.Collections.Generic;
using System.Linq;
using QuaneRel.Client;
using QuaneRel.Client.Guild;
using QuaneRel.Operations;

namespace ExitGames.Client.Photon.LoadBalancing
{
    /// <summary>
    /// The client's view of a game room: its actors by actor number and the room properties it keeps.
    /// </summary>
    public class Room : IPhotonEventsHandler
    {
        private Player _localPlayer;

        protected internal Room(QuaneRelClient client)
        {
            if (client == null)
                throw new ArgumentNullException("client");
            Client = client;
            PlayersDictionary = new Dictionary<int, Player>();
            IsOpen = true;
        }

        public QuaneRelClient Client { get; }

        public Dictionary<int, Player> PlayersDictionary { get; }

        public IEnumerable<Player> Players => PlayersDictionary.Values;

        public int PlayerCount => PlayersDictionary.Count;

        public Player LocalPlayer => _localPlayer;

        /// <summary>
        /// Open while the room still takes players; the server closes it when the match is made.
        /// </summary>
        public bool IsOpen { get; private set; }

        public event Action<Player> OnPlayerRemoved;

        /// <summary>
        /// Null when no actor has that number.
        /// </summary>
        public Player GetPlayer(int id)
        {
            Player player;
            return PlayersDictionary.TryGetValue(id, out player) ? player : null;
        }

        /// <summary>
        /// Adds or replaces the actor under its number; the local actor becomes LocalPlayer.
        /// </summary>
        public void StorePlayer(Player player)
        {
            PlayersDictionary[player.ID] = player;
            player.Room = this;
            if (player.IsLocal)
                _localPlayer = player;
        }

        public void RemovePlayer(int id)
        {
            var player = GetPlayer(id);
            if (player == null)
                return;
            PlayersDictionary.Remove(id);
            if (player == _localPlayer)
                _localPlayer = null;
            OnPlayerRemoved?.Invoke(player);
        }

        /// <summary>
        /// Hands an event that names an actor to that actor.
        /// </summary>
        protected internal virtual bool TryHandleEvent(EventData photonEvent)
        {
            var actorNr = photonEvent[ParameterCode.ActorNr];
            var player = actorNr is int ? GetPlayer((int)actorNr) : null;
            return player != null && player.TryHandleEvent(photonEvent);
        }

        protected internal virtual void CacheProperties(Dictionary<object, object> propertiesToCache)
        {
            object isOpen;
            if (propertiesToCache.TryGetValue((byte)GameParameter.IsOpen, out isOpen))
                IsOpen = (bool)isOpen;
        }

        bool IPhotonEventsHandler.TryHandleEvent(EventData photonEvent)
        {
            return TryHandleEvent(photonEvent);
        }

        void IPhotonEventsHandler.HandleUpdate()
        {
            foreach (var player in PlayersDictionary.Values.ToArray())
                player.HandleUpdate();
        }
    }
}
