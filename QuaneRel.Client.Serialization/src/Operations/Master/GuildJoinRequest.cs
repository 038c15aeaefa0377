
/*
 * Asks to join a guild using its name.
 */
namespace QuaneRel.Operations.Master
{
    public class GuildJoinRequest : Operation
    {
        public GuildJoinRequest()
        {
        }
        
        [DataMember(Code = 0)]
        public string GuildName { get; set; }
    }
}
