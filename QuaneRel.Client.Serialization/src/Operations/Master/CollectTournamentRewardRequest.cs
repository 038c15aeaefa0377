/*
 * Claims tournament rewards for one reward id. Each flag chooses one reward category to include.
 */
using QuaneRel.Db.Model.Entities;
using QuaneRel.MasterServer.Tournament;

namespace QuaneRel.Operations.Master
{
    public class CollectTournamentRewardRequest : Operation
    {
        public CollectTournamentRewardRequest()
        {
        }
        
        /// <summary>
        /// Each true flag below adds one category, for example Global and Guild both true asks for
        /// those two.
        /// </summary>
        [DataMember(Code = 0)]
        public int RewardsId { get; set; }

        [DataMember(Code = 1)]
        public bool Global { get; set; }

        [DataMember(Code = 2)]
        public bool Class { get; set; }

        [DataMember(Code = 3)]
        public bool League { get; set; }

        [DataMember(Code = 4)]
        public bool Guild { get; set; }

        [DataMember(Code = 5)]
        public bool GuildLeague { get; set; }

        [DataMember(Code = 6)]
        public bool LeagueFirstPlace { get; set; }

        [DataMember(Code = 7)]
        public bool GuildLeagueFirstPlace { get; set; }
    }
}
