/*
 * Returns the published info of one guild.
 */
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Operations.Master
{
    public class GuildGetInfoByNameResponse
    { 
        [DataMember(Code = 0)]
        public Guild.PublishedInfo GuildInfo { get; set; }
    }
}
