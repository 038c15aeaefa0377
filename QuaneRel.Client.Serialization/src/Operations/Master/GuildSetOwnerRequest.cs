
/*
 * Names the user who should become the guild owner.
 */
namespace QuaneRel.Operations.Master
{
    public class GuildSetOwnerRequest : Operation
    {
        public GuildSetOwnerRequest()
        {

        }

        [DataMember(Code = 0)]
        public int UserId { get; set; }

    }
}
