
/*
 * Asks to rename the guild to the given string.
 */
namespace QuaneRel.Operations.Master
{
    public class GuildSetNameRequest : Operation
    {
        public GuildSetNameRequest()
        {
        }

        [DataMember(Code = 0)]
        public string Name { get; set; }
    }
}
