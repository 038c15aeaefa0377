/*
 * Holds five leaderboards: global users, guilds, users of one class, league users and league
 * guilds. Each one is a list of top entries under codes 0 to 4, paired with a max-position count
 * under codes 5 to 9. After the response arrives, Configure must be called with the static data
 * service so that every entry can resolve its data. Configure and ToString both read all five
 * arrays.
 */
using QuaneRel.Db.Model.Services;
using QuaneRel.MasterServer.Tournament;

namespace QuaneRel.Operations.Master
{
    public class GetTournamentTopResponse
    {
        /// <summary>
        /// Its max position is under code 5. The arrays and the counts are numbered apart, so the
        /// codes do not follow the order of declaration.
        /// </summary>
        [DataMember(Code = 0)]
        public UserTopEntry[] GlobalUsers { get; set; }

        [DataMember(Code = 5)]
        public int GlobalUsersMaxPosition { get; set; }

        [DataMember(Code = 1)]
        public GuildTopEntry[] Guilds { get; set; }

        [DataMember(Code = 6)]
        public int GuildsMaxPosition { get; set; }
        
        [DataMember(Code = 2)]
        public UserTopEntry[] ClassUsers { get; set; }

        [DataMember(Code = 7)]
        public int ClassUsersMaxPosition { get; set; }

        [DataMember(Code = 3)]
        public UserTopEntry[] LeagueUsers { get; set; }

        [DataMember(Code = 8)]
        public int LeagueUsersMaxPosition { get; set; }

        [DataMember(Code = 4)]
        public GuildTopEntry[] LeagueGuilds { get; set; }
        
        [DataMember(Code = 9)]
        public int LeagueGuildsMaxPosition { get; set; }

        /// <summary>
        /// The parameters come in a different order from the properties: class users first, league
        /// users last. Each array is followed by its max position.
        /// </summary>
        public GetTournamentTopResponse(UserTopEntry[] classUsers, int classUsersMaxPosition, UserTopEntry[] globalUsers, int globalUsersMaxPosition, GuildTopEntry[] guilds, int guildsMaxPosition, GuildTopEntry[] leagueGuilds, int leagueGuildsMaxPosition, UserTopEntry[] leagueUsers, int leagueUsersMaxPosition)
        {
            ClassUsers = classUsers;
            ClassUsersMaxPosition = classUsersMaxPosition;
            GlobalUsers = globalUsers;
            GlobalUsersMaxPosition = globalUsersMaxPosition;
            Guilds = guilds;
            GuildsMaxPosition = guildsMaxPosition;
            LeagueGuilds = leagueGuilds;
            LeagueGuildsMaxPosition = leagueGuildsMaxPosition;
            LeagueUsers = leagueUsers;
            LeagueUsersMaxPosition = leagueUsersMaxPosition;
        }

        public GetTournamentTopResponse()
        {
        }

        /// <summary>
        /// Every array must be non-null, though an empty one is fine. A null array throws before
        /// the arrays after it are configured.
        /// </summary>
        public void Configure(StaticDataService staticData)
        {
            foreach (var globalUser in GlobalUsers) globalUser.Configure(staticData);
            foreach (var globalUser in ClassUsers) globalUser.Configure(staticData);
            // Configures user entries first, then guild entries. Each entry is configured on its
            // own, so the order only matters if one fails partway.
            foreach (var leagueUser in LeagueUsers) leagueUser.Configure(staticData);
            foreach (var guild in Guilds) guild.Configure(staticData);
            foreach (var guild in LeagueGuilds) guild.Configure(staticData);
        }

        public override string ToString()
        {
            // Gives only the array lengths; the max positions are left out. Every array must be
            // non-null here as well.
            return string.Format("Top: Global {0}, Guilds {1}, ClassUsers {2}, Leagues users total {3}, Guilds in league total {4}", GlobalUsers.Length, Guilds.Length, ClassUsers.Length, LeagueUsers.Length, LeagueGuilds.Length);
        }
    }
}
