/*
 * Creates or changes a guild: name, image, flag, country and join status. The status goes on the
 * wire as an int.
 */
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Operations.Master
{
    public class GuildCreateOrAlterRequest : Operation
    {
        public GuildCreateOrAlterRequest()
        {
        }

        [DataMember(Code = 0)]
        public string Name { get; set; }

        [DataMember(Code = 1)]
        public string Image { get; set; }

        [DataMember(Code = 2)]
        public string Flag { get; set; }

        [DataMember(Code = 3)]
        public string Country { get; set; }

        [DataMember(Code = 4)]
        public int StatusCode { get; set; }

        /// <summary>
        /// Status casts StatusCode to and from Guild.JoinStatus with no range check, so any int can
        /// be read back as an enum value even if it is not a named one.
        /// </summary>
        public Guild.JoinStatus Status
        {
            get { return (Guild.JoinStatus)StatusCode; }
            set { StatusCode = (int)value; }
        }
    }
}
