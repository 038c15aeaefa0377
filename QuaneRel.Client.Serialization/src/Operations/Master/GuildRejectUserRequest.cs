
/*
 * Rejects a user from the guild by id, sent under code 1.
 */
namespace QuaneRel.Operations.Master
{
    public class GuildRejectUserRequest : Operation
    {
        public GuildRejectUserRequest()
        {
        }

        [DataMember(Code = 1)]
        public int Id { get; set; }
    }
}
