
/*
 * Sets a custom guild badge from a data string.
 */
namespace QuaneRel.Operations.Master
{
    public class GuildSetBadgeCustomRequest : Operation
    {
        public GuildSetBadgeCustomRequest()
        {

        }

        [DataMember(Code = 0)]
        public string Data { get; set; }
    }
}
