#region

using AqlaSerializer;
using Lite.Events;
using System.Xml.Serialization;
using SlimMath;

#endregion

#pragma warning disable 1591

namespace QuaneRel.Events.Game
{
    /// <summary>
    /// Event that is sent when the actor's position changes.
    /// Also it is used to distribute current velocity of a player to other clients.
    /// </summary>
    public class MoveEvent : LiteEventBase
    {
        #region Network properties
        /// <summary>
        /// Position when the event occured
        /// </summary>
        [DataMember(Code = (byte)0)]
        public SlimVector3 Position { get; set; }

        /// <summary>
        /// Lets receivers order moves and drop stale ones. The unit is set by the sender.
        /// </summary>
        [DataMember(Code = (byte)1)]
        public int Timestamp { get; set; }

        /// <summary>
        /// Goes out together with Position so other clients can predict motion between updates.
        /// Code 3 is not used.
        /// </summary>
        [DataMember(Code = (byte)2)]
        public SlimVector3 Velocity { get; set; }

        /// <summary>
        /// Angle on Y axis in 65535 value
        /// </summary>
        [DataMember(Code = (byte)4)]
        public ushort YAngle { get; set; }
        #endregion
    }
}
