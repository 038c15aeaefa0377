using QuaneRel.Events;

namespace Lite.Events
{
    /// <summary>
    /// Base of the in-game events: Code is the event code, ActorNr the actor that caused it.
    /// </summary>
    public abstract class LiteEventBase : DataContract
    {
        protected LiteEventBase()
        {
        }

        protected LiteEventBase(byte code)
        {
            Code = code;
        }

        public byte Code { get; set; }

        [DataMember(Code = (byte)Lite.Operations.ParameterKey.ActorNr, IsOptional = true)]
        public int ActorNr { get; set; }
    }
}
