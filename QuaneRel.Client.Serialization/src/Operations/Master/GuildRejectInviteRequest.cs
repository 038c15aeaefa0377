
/*
 * Declines a guild invite by guild id.
 */
namespace QuaneRel.Operations.Master
{
    public class GuildRejectInviteRequest : Operation
    {
        public GuildRejectInviteRequest()
        {

        }

        [DataMember(Code = 0)]
        public int GuildId { get; set; }
    }
}
