/*
 * Searches guilds using a name string.
 */
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Operations.Master
{
    public class FindMatchingGuildsRequest : Operation
    {
        public FindMatchingGuildsRequest()
        {

        }

        [DataMember(Code = 0)]
        public string GuildName { get; set; }
    }
}
