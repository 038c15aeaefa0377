using AqlaSerializer;
using System.Xml.Serialization;
using Lite.Events;

#pragma warning disable 1591

namespace QuaneRel.Events.Game
{
    /// <summary>
    /// Event that represents heal event.
    /// Sent to client whenever his health changes from heal.
    /// </summary>
    public class HealReceivedEvent : LiteEventBase
    {
        #region Network properties

        /// <summary>
        /// Number of actor who dealt the heal to the current player
        /// </summary>
        [DataMember(Code = 0)]
        public int? SourceActorNr { get; set; }

        /// <summary>
        /// Ability that was used to instance this heal event.
        /// </summary>
        [DataMember(Code = 1, IsOptional = true)]
        public int? SourceAbilityId { get; set; }

        /// <summary>
        /// Hit points the character will get restored.
        /// </summary>
        [DataMember(Code = 2)]
        public int HealValue { get; set; }
        #endregion

    }
}
