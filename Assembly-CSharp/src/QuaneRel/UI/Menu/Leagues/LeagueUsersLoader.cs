/*
 * Fills the player league leaderboard from the cached TournamentTopLoader result. LoadMyData fills
 * the row for the local player. LoadAll builds one cell per named league player, updates the local
 * row's position and points the grid at it. Configure must run before LoadAll, which refreshes the
 * grid whether or not data was loaded.
 */
using QuaneRel.Db.Model.Entities;
using QuaneRel.UI.Menu.Tables;
using UnityClient;
using QuaneRel.MasterServer.Tournament;
using UnityEngine;
using EZData;
using QuaneRel.Leaderboards.Loaders;

namespace QuaneRel.UI.Menu.Leagues
{
    public class LeagueUsersLoader
    {
        private readonly INetworkManager _networkManager;
        private readonly TournamentTopLoader _tournamentTopLoader;
        private readonly TableCellPopup _tableCellPopup;


        public LeagueUsersLoader(INetworkManager networkManager,
                                 TournamentTopLoader tournamentTopLoader,
                                 TableCellPopup tableCellPopup,
                                 UserCellContext myData)
        {
            _networkManager = networkManager;
            _tournamentTopLoader = tournamentTopLoader;
            _tableCellPopup = tableCellPopup;
            MyData = myData;
        }

        /// <summary>
        /// The local player's row, handed to the view by LoadMyData and updated by LoadAll.
        /// </summary>
        public UserCellContext MyData { get; protected set; }

        protected LeaderboardsGridController GridController { get; set; }

        public void Configure(LeaderboardsGridController gridController)
        {
            GridController = gridController;
        }


        /// <summary>
        /// Binds MyData into the given variable and fills it from the client's own user. The user's
        /// GuildId is set from the guild service, and the row gets the Stranger status that every
        /// row here uses.
        /// </summary>
        public void LoadMyData(VariableContext<EZData.Context> myData)
        {
            myData.Value = MyData;

            User.PublishedInfo user = (User.PublishedInfo)_networkManager.Client.User.DbEntity;
                user.GuildId = _networkManager.Client.MasterService.GuildService.Guild.Id;

            var userCellData = new UserCellData(user, UserCellData.MemberStatus.Stranger);
            MyData.SetData(userCellData);

        }

        /// <summary>
        /// Entries with an empty or null nickname are skipped and take no number: with A, an
        /// unnamed entry and B, the rows read 1 for A and 2 for B. When the local player is listed,
        /// MyData takes its number and tournament XP, and the grid index is zero based.
        /// </summary>
        public void LoadAll(Collection<EZData.Context> items)
        {
            if (_tournamentTopLoader.TournamentTop != null && _tournamentTopLoader.TournamentTop.LeagueUsers != null)
            {
                // The loading indicator is turned on only when there is data, but it is turned off
                // at the end in every case.
                LoadingManager.singleton.SetLoading(true);

                int userCount = 0;

                foreach (UserTopEntry entry in _tournamentTopLoader.TournamentTop.LeagueUsers)
                {
                    User.PublishedInfo user = entry.Entity;

                    if (!string.IsNullOrEmpty(user.Nickname))
                    {
                        userCount++;
                        
                        var userCellData = new UserCellData(entry.Entity, UserCellData.MemberStatus.Stranger, userCount)
                        {
                            Xp = entry.Entity.TournamentXP
                        };

                        if (userCellData.IsLocalItem)
                        {
                            MyData.Number = userCount.ToString();
                            MyData.Xp = entry.Entity.TournamentXP;
                            GridController.UserItemIndex = userCount - 1;
                        }

                        var cellContext = new UserCellContext(_tableCellPopup);
                        cellContext.SetData(userCellData);
                        items.Add(cellContext);
                    }


                }

                // Unlike the guild list, this fallback runs for any player not found in the list,
                // with no membership check.
                if (GridController.UserItemIndex == -1)
                {
                    int pos = Mathf.Clamp(_networkManager.Client.MasterService.TournamentService.UserPosition.LeaguePosition.Position,
                        0, 1000);

                    // 1000 or more shows "999+"; otherwise the shown number is the player's league
                    // position, or "0" when none were listed.
                    MyData.Number = pos == 1000
                        ? "999+"
                        : (userCount <= 0 ? 0 : pos).ToString();

                    MyData.Xp = 0;
                    if (userCount > 0)
                    {
                        // Points one past the last row, which is the index of the cell appended
                        // below.
                        GridController.UserItemIndex = userCount;
                    }
                }

                if (userCount > 0)
                {
                    // Appended after the rows only when at least one named player was listed.
                    items.Add(new UserCellContext(_tableCellPopup) { Number = "-2" });
                }
            }

            GridController.Refresh();
            LoadingManager.singleton.SetLoading(false);
        }
    }
}
