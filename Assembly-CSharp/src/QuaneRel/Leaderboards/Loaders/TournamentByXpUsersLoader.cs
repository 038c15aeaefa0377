/*
 * Supplies the global user list held by the shared TournamentTopLoader to the base tournament
 * loader, which builds the rows.
 */
using QuaneRel.MasterServer.Tournament;
using UnityClient;

namespace QuaneRel.Leaderboards.Loaders
{
    [System.Obsolete("POSTPONED", true)]
    public class TournamentByXpUsersLoader : TournamentUsersLoader
    {
        private readonly TournamentTopLoader _tournamentTopLoader;

        public TournamentByXpUsersLoader(INetworkManager networkManager, TournamentTopLoader tournamentTopLoader)
            : base(networkManager, tournamentTopLoader)
        {
            _tournamentTopLoader = tournamentTopLoader;
        }

        protected override UserTopEntry[] UsersTop
        {
            get
            {
                // Falls back to an empty array when no top is loaded yet or it has no global list,
                // so LoadAll then adds no rows.
                return _tournamentTopLoader.TournamentTop != null
                       && _tournamentTopLoader.TournamentTop.GlobalUsers != null
                    ? _tournamentTopLoader.TournamentTop.GlobalUsers
                    : new UserTopEntry[0];
            }
        }
    }
}
