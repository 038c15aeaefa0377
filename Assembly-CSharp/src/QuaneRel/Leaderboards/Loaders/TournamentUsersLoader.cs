/*
 * Shared row builder for tournament user leaderboards. Subclasses choose which UserTopEntry array
 * UsersTop returns, and LoadAll turns each entry into a numbered cell synchronously, without a
 * network request. Each cell carries level progress and selected-character progress computed
 * through BalanceUtils.
 */
using QuaneRel.MasterServer.Tournament;
using QuaneRel.Utils;
using SimpleLogger;
using UnityClient;

namespace QuaneRel.Leaderboards.Loaders
{
    [System.Obsolete("POSTPONED", true)]
    public abstract class TournamentUsersLoader : UsersLoader
    {
        private readonly INetworkManager _networkManager;
        private readonly TournamentTopLoader _tournamentTopLoader;

        protected TournamentUsersLoader(INetworkManager networkManager, TournamentTopLoader tournamentTopLoader)
            : base(networkManager)
        {
            _networkManager = networkManager;
            _tournamentTopLoader = tournamentTopLoader;
        }

        public TournamentTopLoader TournamentTopLoader
        {
            get { return _tournamentTopLoader; }
        }

        protected abstract UserTopEntry[] UsersTop { get; }

        public override void LoadAll(TableSellInfoContext.ResponseDelegate openDelegate,
            TableSellInfoContext.ResponseDelegate inviteDelegate)
        {
            LoadingManager.singleton.SetLoading(true);
            var number = 0;

            foreach (var byXp in UsersTop)
            {
                // Logged before the increment, so the first entry appears as "0. " plus its
                // nickname while its row number is 1.
                Logger.Log(number + ". " + byXp.Entity.Nickname);
                number += 1;
                // The class icon key is the selected character's class name in lower case, and
                // IsLocalItem compares the entry's id with the logged-in user's id.
                var userInfo = new LeaderboardCellInfoData
                {
                    Obj = byXp,
                    Name = byXp.Entity.Nickname,
                    Number = number,
                    Online = byXp.Entity.IsActive,
                    Level = byXp.Entity.Level,
                    Xp = byXp.Entity.XP,
                    UserXP = BalanceUtils.UserLevelProgress01(_networkManager, byXp.Entity.XP, byXp.Entity.Level),
                    ClassVisible = true,
                    ClassLevel = byXp.Entity.SelectedCharacter.Level,
                    ClassXP = BalanceUtils.CalculateCharacterXP(_networkManager, byXp.Entity.SelectedCharacter),
                    ClassIcon = byXp.Entity.SelectedCharacter.Class.Name.ToLower(),
                    Flag = byXp.Entity.Country,
                    IsLocalItem = byXp.Entity.Id == _networkManager.Client.User.DbEntity.Id,
                    OpenDetailDelegate = openDelegate
                };

                if (userInfo.IsLocalItem)
                {
                    MyData.Number = number.ToString();
                    LeaderboardGrid.UserItemIndex = number - 1;
                }
                CycleCollectionHandler.Add(userInfo);
            }

            // There is no guild-membership check here: if the local user is not listed, the rank
            // reads as the entry count plus "+", e.g. "100+", with the index one past the last
            // row; an empty list gives "0+" and leaves the index at -1.
            if (LeaderboardGrid.UserItemIndex == -1)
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
