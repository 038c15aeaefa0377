/*
 * Returns the guilds that a name search matched.
 */
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Operations.Master
{
    public class FindMatchingGuildsResponse
    {
        [DataMember(Code = 0)]
        public Guild.PublishedInfo[] Guilds { get; set; }

        public FindMatchingGuildsResponse()
        {

        }
    }
}
