/*
 * Fills the guild league leaderboard from the cached TournamentTopLoader result. LoadMyData fills
 * the row for the local guild. LoadAll builds one cell per league guild, updates the local row's
 * position and points the grid at it. Configure must run before LoadAll, which writes to the grid
 * controller and refreshes it even when no data is loaded.
 */
using QuaneRel.UI.Menu.Tables;
using UnityClient;

namespace QuaneRel.UI.Menu.Leagues
{
    using EZData;
    using Leaderboards.Loaders;
    using UnityEngine;

    public class LeagueGuildsLoader
    {
        private readonly INetworkManager _networkManager;
        private readonly TournamentTopLoader _tournamentTopLoader;
        private readonly TableCellPopup _tableCellPopup;


        public LeagueGuildsLoader(INetworkManager networkManager,
                                  TournamentTopLoader tournamentTopLoader,
                                  TableCellPopup tableCellPopup,
                                  ClanCellContext myData)
        {
            _networkManager = networkManager;
            _tournamentTopLoader = tournamentTopLoader;
            _tableCellPopup = tableCellPopup;
            MyData = myData;
        }

        /// <summary>
        /// The local guild's row, handed to the view by LoadMyData and updated by LoadAll.
        /// </summary>
        public ClanCellContext MyData { get; protected set; }

        protected LeaderboardsGridController GridController { get; set; }

        public void Configure(LeaderboardsGridController gridController)
        {
            GridController = gridController;
        }


        /// <summary>
        /// Binds MyData into the given variable and fills it from the local guild; outside a guild
        /// only the name is blanked.
        /// </summary>
        public void LoadMyData(VariableContext<Context> myData)
        {
            myData.Value = MyData;

            if (_networkManager.Client.MasterService.GuildService.InGuild)
            { 
                var guild = _networkManager.Client.MasterService.GuildService.Guild;
                var clanCellData = new ClanCellData(guild);
                MyData.SetData(clanCellData);
            }
            else
            {
                MyData.Name = string.Empty;
            }
        }

        /// <summary>
        /// Numbers cells from 1 in list order. When the local guild is listed, MyData takes its
        /// number and Xp, and the grid index is zero based: as the second of three entries it gets
        /// "2" and index 1.
        /// </summary>
        public void LoadAll(Collection<Context> items)
        {
            if (_tournamentTopLoader.TournamentTop != null && _tournamentTopLoader.TournamentTop.LeagueGuilds != null)
            {
                // The loading indicator is turned on only when there is data, but it is turned off
                // at the end in every case.
                LoadingManager.singleton.SetLoading(true);

                int itemIndex = 0;

                foreach (var entry in _tournamentTopLoader.TournamentTop.LeagueGuilds)
                {
                    itemIndex++;

                    var clanCellData = new ClanCellData(entry.Entity, itemIndex)
                    {
                        Xp = entry.Xp
                    };

                    if (clanCellData.IsLocalItem)
                    {
                        MyData.Number = itemIndex.ToString();
                        MyData.Xp = entry.Xp;
                        GridController.UserItemIndex = itemIndex - 1;
                    }

                    var cellContext = new ClanCellContext(_tableCellPopup, null);
                    cellContext.SetData(clanCellData);
                    items.Add(cellContext);
                }

                // Reached only for a guild member whose guild was not in the list while
                // UserItemIndex is still -1; the number then comes from the server's league
                // position.
                if (_networkManager.Client.MasterService.GuildService.InGuild && GridController.UserItemIndex == -1)
                {
                    int pos = Mathf.Clamp(_networkManager.Client.MasterService.TournamentService.UserPosition.GuildLeaguePosition.Position, 
                        0, 1000);

                    // The position is clamped to 0..1000, and 1000 shows as "999+". Any other
                    // position is shown as reported by the server.
                    MyData.Number = pos == 1000
                        ? "999+"
                        : pos.ToString(); 

                    MyData.Xp = 0;
                    if (itemIndex > 0)
                    {
                        // Points one past the last guild row, for example 20 when there are 20
                        // rows, which is the index of the cell appended below.
                        GridController.UserItemIndex = itemIndex;
                    }
                }

                if (itemIndex > 0)
                {
                    // Appended after the rows only when at least one guild was listed.
                    items.Add(new ClanCellContext(_tableCellPopup, null) { Number = "-2" });
                }
            }

            GridController.Refresh();

            LoadingManager.singleton.SetLoading(false);
        }
    }
}
