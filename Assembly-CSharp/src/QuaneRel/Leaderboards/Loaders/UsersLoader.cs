/*
 * Loads the top users by XP from the master service into a leaderboard table. Configure supplies
 * the table pieces and the row limit, LoadMyData builds the local user's own row from the
 * logged-in account, and LoadAll requests the list and builds numbered rows in its reply handler.
 * Users without a clan get an Invite action when the local player belongs to a guild.
 */
using QuaneRel.Db.Model.Entities;
using QuaneRel.UI.Menu.Tables;
using Ninject;
using SimpleLogger;
using UnityClient;

namespace QuaneRel.Leaderboards.Loaders
{
    [System.Obsolete("POSTPONED", true)]
    public class UsersLoader : ILoader
    {
        private readonly INetworkManager _networkManager;

        public UsersLoader(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        /// <summary>
        /// Set by Ninject property injection; LoadAll switches it on and off, so it must be
        /// injected before loading.
        /// </summary>
        [Inject]
        public LoadingBarContext LoadingBar { get; set; }

        public bool InCountry { private get; set; }

        protected TableSellInfoContext MyData { get; set; }
        protected LeaderboardCycleCollectionHandler CycleCollectionHandler { get; set; }
        protected LeaderboardsGridController LeaderboardGrid { get; set; }
        protected int MaxTableItems { get; set; }

        public ILoader Configure(TableSellInfoContext myData, LeaderboardCycleCollectionHandler cycleCollectionHandler,
            LeaderboardsGridController leaderboardGrid, int maxTableItems)
        {
            MyData = myData;
            CycleCollectionHandler = cycleCollectionHandler;
            LeaderboardGrid = leaderboardGrid;
            MaxTableItems = maxTableItems;

            return this;
        }

        public void LoadMyData(TableSellInfoContext.ResponseDelegate openDelegate,
            TableSellInfoContext.ResponseDelegate inviteDelegate = null)
        {
            // The logged-in account is cast to User.PublishedInfo and shown with rank 0; a GuildId
            // of 0 adds the "not in a clan" note, any other value an empty one.
            var me = (User.PublishedInfo)_networkManager.Client.User.DbEntity;
            var userInfo = new LeaderboardCellInfoData(me, 0, me.GuildId != 0 ? string.Empty : "not in a clan")
            {
                OpenDetailDelegate = openDelegate
            };

            MyData.SetData(userInfo);
        }

        public virtual void LoadAll(TableSellInfoContext.ResponseDelegate openDelegate,
            TableSellInfoContext.ResponseDelegate inviteDelegate = null)
        {
            LoadingBar.SetLoading(true, null);
            // MaxTableItems from Configure and InCountry from its setter are passed as the
            // request's arguments, so both must be set before this call.
            _networkManager.Client.MasterService.GetUsersByXP(MaxTableItems, InCountry).OnReceived += result =>
            {
                if (result.HasResult)
                {
                    var number = 0;
                    // Read once per reply, so every row in this batch uses the same membership
                    // state.
                    var inGuild = _networkManager.Client.MasterService.GuildService.InGuild;
                    foreach (var user in result.Result)
                    {
                        Logger.Log(number + ". " + user.Nickname);
                        number += 1;
                        var userInfo = new LeaderboardCellInfoData(user, number,
                            user.GuildId != 0 ? string.Empty : "not in a clan")
                        {
                            OpenDetailDelegate = openDelegate
                        };

                        // Only users with GuildId 0 get the Invite action, and only while the
                        // local player is in a guild; inviteDelegate defaults to null when not
                        // passed.
                        if (inGuild && user.GuildId == 0)
                        {
                            userInfo.ApproveDelegate = inviteDelegate;
                            userInfo.ApproveText = "Invite";
                        }

                        if (userInfo.IsLocalItem)
                        {
                            MyData.Number = number.ToString();
                            LeaderboardGrid.UserItemIndex = number - 1;
                        }
                        CycleCollectionHandler.Add(userInfo);
                    }

                    // Relies on UserItemIndex being -1 before loading; an unlisted player shows as
                    // the count plus "+", with the index one past the last row.
                    if (LeaderboardGrid.UserItemIndex == -1)
                    {
                        MyData.Number = number + "+";
                        if (number > 0)
                        {
                            LeaderboardGrid.UserItemIndex = number;
                        }
                    }
                }
                else
                {
                    Logger.Log(Logger.Level.Error, "No result from server for top users by xp (E4201)");
                }

                // Runs after both success and failure, so the loading bar is hidden either way.
                CycleCollectionHandler.UpdateItems();
                LoadingBar.SetLoading(false, null);
            };
        }
    }
}
