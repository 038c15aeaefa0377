// Stand-in for the Photon client library (ExitGames.Client.Photon): the messages that travel between client and server.
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon
{
    public class OperationRequest
    {
        public byte OperationCode { get; set; }
        public Dictionary<byte, object> Parameters { get; set; }
    }

    public class OperationResponse
    {
        public byte OperationCode { get; set; }
        public short ReturnCode { get; set; }
        public string DebugMessage { get; set; }
        public Dictionary<byte, object> Parameters { get; set; }

        public string ToStringFull()
        {
            var ps = Parameters == null ? "" : string.Join(", ", Parameters.Select(p => p.Key + "=" + p.Value));
            return string.Format("OperationResponse {0}: ReturnCode: {1} ({2}). Parameters: {{{3}}}", OperationCode, ReturnCode, DebugMessage, ps);
        }
    }

    public class EventData
    {
        public byte Code { get; set; }
        public Dictionary<byte, object> Parameters { get; set; }

        public object this[byte key]
        {
            get { object v; return Parameters != null && Parameters.TryGetValue(key, out v) ? v : null; }
            set { (Parameters ?? (Parameters = new Dictionary<byte, object>()))[key] = value; }
        }

        public override string ToString()
        {
            return string.Format("Event {0}.", Code);
        }
    }
}
