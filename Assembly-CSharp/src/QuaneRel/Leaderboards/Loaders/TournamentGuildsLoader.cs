/*
 * Builds the guild leaderboard from the tournament top already held by TournamentTopLoader instead
 * of sending a request, so the whole table is filled synchronously inside LoadAll.
 */
using QuaneRel.MasterServer.Tournament;
using UnityClient;

namespace QuaneRel.Leaderboards.Loaders
{
    [System.Obsolete("POSTPONED", true)]
    public class TournamentGuildsLoader : GuildsLoader
    {
        /// <summary>
        /// A separate field from the base class's private one, holding the same network manager
        /// passed to both constructors.
        /// </summary>
        private readonly INetworkManager _networkManager;
        private readonly TournamentTopLoader _tournamentTopLoader;

        public TournamentGuildsLoader(INetworkManager networkManager, TournamentTopLoader tournamentTopLoader)
            : base(networkManager)
        {
            _networkManager = networkManager;
            _tournamentTopLoader = tournamentTopLoader;
        }

        public TournamentTopLoader TournamentTopLoader
        {
            get { return _tournamentTopLoader; }
        }

        public override void LoadAll(TableSellInfoContext.ResponseDelegate openDelegate,
            TableSellInfoContext.ResponseDelegate inviteDelegate)
        {
            LoadingManager.singleton.SetLoading(true);
            var number = 0;

            // TournamentTop must already be loaded before this runs; rows are numbered from 1 in
            // list order.
            foreach (var guild in _tournamentTopLoader.TournamentTop.Guilds)
            {
                number += 1;
                CycleCollectionHandler.Add(new LeaderboardCellInfoData
                {
                    Obj = guild.Entity,
                    Name = guild.Entity.Name,
                    Number = number,
                    Xp = guild.Entity.XpSum,
                    IsClanItem = true,
                    OpenDetailDelegate = openDelegate
                });

                // The local guild is found by comparing ids with the guild service's current
                // guild; the row is added before this check, and its zero-based index is number
                // minus one.
                if (guild.Entity.Id == _networkManager.Client.MasterService.GuildService.Guild.Id)
                {
                    MyData.Number = number.ToString();
                    LeaderboardGrid.UserItemIndex = number - 1;
                }
            }

            // Same fallback as the base loader: an unlisted local guild shows as, for example,
            // "30+" with the index one past the last row.
            if (_networkManager.Client.MasterService.GuildService.InGuild &&
                LeaderboardGrid.UserItemIndex == -1)
            {
                MyData.Number = number + "+";
                if (number > 0)
                {
                    LeaderboardGrid.UserItemIndex = number;
                }
            }

            CycleCollectionHandler.UpdateItems();
            LoadingManager.singleton.SetLoading(false);
        }
    }
}
