
/*
 * Reports the result of a guild rename as one byte. The nested enum gives the four results names,
 * and ToString prints both the name and the raw code.
 */
namespace QuaneRel.Operations.Master
{
    public class GuildSetNameResponse
    {    
        /// <summary>
        /// Values start at 0: Ok is 0 and NameHasWrongLength is 3. Reordering the names changes
        /// what each byte on the wire means.
        /// </summary>
        public enum ResponseType : byte
        {
            Ok,
            AccessRightsError,
            NameAlreadyExists,
            NameHasWrongLength
        }

        [DataMember(Code = 0)]
        public byte ResponseCode { get; set; }

        public ResponseType Response
        {
            // Casts with no range check, so a byte above 3 gives an enum value that has no name.
            get { return (ResponseType) ResponseCode; }
            set { ResponseCode = (byte) value; }
        }

        public GuildSetNameResponse(ResponseType responseCode)
        {
            ResponseCode = (byte)responseCode;
        }

        public GuildSetNameResponse(byte responseCode)
        {
            ResponseCode = responseCode;
        }

        public GuildSetNameResponse()
        {
        }

        /// <summary>
        /// Prints both name and number, for example "Code Ok (0)".
        /// </summary>
        public override string ToString()
        {
            return "GuildSetNameResponse: Code " + Response + " (" + ResponseCode + ")";
        }
    }
}
