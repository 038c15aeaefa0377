using System.Collections.Generic;
using QuaneRel.Client.Serialization;

namespace Lite.Operations
{
    /// <summary>
    /// The game server's answer to joining: the local actor's number and the room's current actor and game properties.
    /// </summary>
    public class JoinResponse : DataContract
    {
        [DataMember(Code = (byte)ParameterKey.ActorNr)]
        public int ActorNr { get; set; }

        /// <summary>
        /// Actor number to that actor's properties.
        /// </summary>
        [DataMember(Code = (byte)ParameterKey.ActorProperties, IsOptional = true)]
        public Dictionary<object, object> CurrentActorProperties { get; set; }

        [DataMember(Code = (byte)ParameterKey.GameProperties, IsOptional = true)]
        public Dictionary<object, object> CurrentGameProperties { get; set; }
    }
}
