/*
 * Reports the result of a guild join as a byte code, with the guild's published info. The Response
 * property reads and writes that byte as the nested enum.
 */
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Operations.Master
{
    public class GuildJoinResponse
    {
        [DataMember(Code = 0)]
        public byte ResponseCode { get; set; }

        [DataMember(Code = 1)]
        public Guild.PublishedInfo Guild { get; set; }

        public ResponseType Response
        {
            // Casts with no range check: 0 is Joined, 1 is Requested, 2 is Error. Any other byte
            // becomes an enum value that has no name.
            get { return (ResponseType)ResponseCode; }
            set { ResponseCode = (byte)value; }
        }

        public GuildJoinResponse(byte responseCode, Guild.PublishedInfo guild)
        {
            ResponseCode = responseCode;
            Guild = guild;
        }

        public GuildJoinResponse() { }

        /// <summary>
        /// Values follow the declaration order from 0, so reordering these names changes what each
        /// byte on the wire means.
        /// </summary>
        public enum ResponseType : byte
        {
            Joined,
            Requested,
            Error,
        }
    }
}
