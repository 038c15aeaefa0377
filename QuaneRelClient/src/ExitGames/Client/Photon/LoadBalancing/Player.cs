using System.Collections.Generic;
using QuaneRel.Client;
using QuaneRel.Operations.Game;

namespace ExitGames.Client.Photon.LoadBalancing
{
    /// <summary>
    /// One actor of a room, known by its actor number.
    /// </summary>
    public abstract class Player
    {
        protected internal Player(int actorNr, QuaneRelClient client)
        {
            ID = actorNr;
            Client = client;
        }

        public int ID { get; }

        public QuaneRelClient Client { get; }

        public abstract bool IsLocal { get; }

        public Room Room { get; protected internal set; }

        /// <summary>
        /// Free for the game to hang its own object on the actor.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Runs once per client update; the base actor has nothing to update.
        /// </summary>
        protected internal virtual void HandleUpdate()
        {
        }

        /// <summary>
        /// The base actor takes no events.
        /// </summary>
        protected internal virtual bool TryHandleEvent(EventData photonEvent)
        {
            return false;
        }

        /// <summary>
        /// The base actor keeps no properties; subclasses read theirs with GetPropertyValue.
        /// </summary>
        protected internal virtual void CacheProperties(Dictionary<object, object> properties)
        {
        }

        /// <summary>
        /// Sets field and returns true when the properties hold the parameter (keyed by its byte).
        /// </summary>
        protected bool GetPropertyValue<T>(Dictionary<object, object> properties, ActorParameter parameter, ref T field)
        {
            object value;
            if (properties == null || !properties.TryGetValue((byte)parameter, out value))
                return false;
            field = (T)value;
            return true;
        }

        public override string ToString()
        {
            return "Actor " + ID;
        }
    }
}
