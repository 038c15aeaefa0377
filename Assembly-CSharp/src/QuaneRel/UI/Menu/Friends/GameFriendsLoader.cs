/*
 * Builds the list of friend cells for a friends table. Load chooses a filter predicate, then
 * LoadFriends reads the friend service's current friends, sorts and filters them, and wraps each
 * one in a UserCellContext. OnLoadingOver then hands a message and the cell list to its
 * subscribers. Configure supplies the ID list that the Facebook and InGame filters test against,
 * and it must run before Load because the predicate captures the list when it is built. A
 * ten-second halt timer is started before loading and cancelled afterwards. The _items list is
 * reused and cleared on each Load, so subscribers always receive the same list instance.
 */
using QuaneRel.Client.Friends;
using static QuaneRel.Db.Model.Entities.User;
using QuaneRel.UI.Menu.Tables;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityClient;

namespace QuaneRel.UI.Menu.Friends
{
    public class GameFriendsLoader : IDisposable
    {
        private readonly INetworkManager _networkManager;

        private readonly WindowEventManager _windowEventManager;
        private readonly FriendInviteManager _friendInviteManager;

        /// <summary>
        /// Guards Load against re-entry. It is set at the start of Load and cleared only in
        /// InvokeLoadingOver, so a Load called while it is true does nothing.
        /// </summary>
        private bool _loading;

        /// <summary>
        /// IDs that the Facebook and InGame filters compare with FacebookId. Configure replaces the
        /// list but never sets it to null.
        /// </summary>
        private List<long> _fbFriendsID = new List<long>();

        /// <summary>
        /// Cells built by the last Load, passed by reference to OnLoadingOver listeners.
        /// </summary>
        private List<UserCellContext> _items = new List<UserCellContext>();
        /// <summary>
        /// Starts as Empty, so disposing it before any ScheduleHalt call does nothing.
        /// </summary>
        private IDisposable _haltDisposable = Disposable.Empty;

        [Ninject.Inject]
        public LoadingBarContext LoadingBar { get; set; }

        public GameFriendsLoader(INetworkManager networkManager,
            WindowEventManager windowEventManager, 
            FriendInviteManager friendInviteManager)
        {
            _networkManager = networkManager;

            _windowEventManager = windowEventManager;
            _friendInviteManager = friendInviteManager;
        }

        /// <summary>
        /// The message is empty when at least one friend passed the filter, and it is a notice text
        /// otherwise.
        /// </summary>
        public event Action<string, List<UserCellContext>> OnLoadingOver;

        public void Configure(List<long> fbFriendsID)
        {
            // A null argument keeps the previous list rather than clearing it.
            if (fbFriendsID != null)
                _fbFriendsID = fbFriendsID;
        }

        protected void InvokeLoadingOver(string mes)
        {
            // The flag is cleared before listeners are notified, so a handler can start another
            // Load.
            _loading = false;

            if (OnLoadingOver != null)
                OnLoadingOver(mes, _items);
        }

        public void Load(FriendFilter filterType, SortType sortType, SortDirection sortDirection)
        {
            if(_loading)
                return;

            _loading = true;

            SimpleLogger.Logger.Log<GameFriendsLoader>("Retrieve game friends");

            _items.Clear();

            // The halt timer starts before any friend data is read and is disposed once
            // LoadFriends returns.
            ScheduleHalt();
            LoadingBar.SetLoading(true);

            var count = 0;

            var predicate = GetPredicate(filterType);
            var comparer = GetComparer(sortType);

            // Only current friends are loaded, and the count is the number that passed the filter.
            count += LoadFriends(predicate, sortType, sortDirection);

            LoadingBar.SetLoading(false);

            _haltDisposable.Dispose();

            InvokeLoadingOver(count <= 0 ? "You don't have friends\nin the Heroes Rage yet." : string.Empty);
        }

        private int LoadFriends(Func<PublishedInfo, bool> filterPred, SortType sortType, SortDirection sortDir)
        {
            PublishedInfo[] users;

            // FriendDateComparer compares FriendInfoValue, which carries DateAdded. For ByDate the
            // friends are therefore sorted before being projected to PublishedInfo, because
            // GetComparer returns null for that case.
            if (sortType == SortType.ByDate)
            {
                var friends = _networkManager.Client.MasterService.FriendService.Friends.ToArray();

                Array.Sort(friends, new FriendDateComparer());

                users = friends.Select(x => x.User).Where(filterPred).ToArray();
            }
            else
            {
                users = _networkManager.Client.MasterService.FriendService.Friends.Select(x => x.User).Where(filterPred).ToArray();
                Array.Sort(users, GetComparer(sortType));
            }

            var total = users.Count();
            var leftCount = total;

            // Cells are emitted by walking the array, sorted ascending, either forwards or
            // backwards. For example, three users with Descending visit indexes 2, 1, 0.
            var orderSign = sortDir == SortDirection.Ascending ? 1 : -1;
            var curIndex = sortDir == SortDirection.Ascending ? 0 : leftCount - 1;

            while (leftCount > 0)
            {
                // The third argument is the 1-based position in display order. total - leftCount +
                // 1 gives 1, 2, 3 for three users whatever the direction.
                var cellData = new UserCellData(users[curIndex], UserCellData.MemberStatus.Stranger, total - leftCount + 1);
                var cell = new UserCellContext(OpenFriendProfile);
                cell.SetData(cellData);

                _items.Add(cell);

                curIndex += orderSign;
                leftCount--;
            }

            return total;
        }

        private int LoadOutgoingRequests(Func<PublishedInfo, bool> filterPred, SortType sortType, SortDirection sortDir)
        {
            var users = _networkManager.Client.MasterService.FriendService.OutgoingInvites.Where(filterPred).ToArray();

            // Outgoing invites are not sorted for ByDate. The direction is inverted instead, so
            // Ascending walks the array from its last element.
            if (sortType == SortType.ByDate)
                sortDir = sortDir == SortDirection.Ascending ? SortDirection.Descending : SortDirection.Ascending;
            else
                Array.Sort(users, GetComparer(sortType));

            var total = users.Count();
            var leftCount = total;

            var orderSign = sortDir == SortDirection.Ascending ? 1 : -1;
            var curIndex = sortDir == SortDirection.Ascending ? 0 : leftCount - 1;

            while (leftCount > 0)
            {
                // Invite cells get position 0 and are drawn at half opacity.
                var cellData = new UserCellData(users[curIndex], UserCellData.MemberStatus.Stranger, 0);
                var cell = new UserCellContext(OpenFriendProfile);
                cell.SetData(cellData);

                cell.Opacity = 0.5f;

                _items.Add(cell);

                curIndex += orderSign;
                leftCount--;
            }

            return total;
        }

        private void OpenFriendProfile(UserCellContext cell)
        {
            // Each cell receives this handler at construction, and it pushes the cell's raw data
            // to the profile-opening stream.
            _windowEventManager.OpenActualUserProfileQuery.OnNext(cell.Data.rawData);
        }

        /// <summary>
        /// ByDate yields null because date ordering needs FriendInfoValue and is handled inside
        /// LoadFriends. Unknown values fall back to name order.
        /// </summary>
        private IComparer<PublishedInfo> GetComparer(SortType sortType)
        {
            switch (sortType)
            {
                case SortType.AZOrder:
                    return new UserNameComparer();
                case SortType.ByDate:
                    return null;
                case SortType.ByOnline:
                    return new FriendOnlineComparer();
                case SortType.ByRating:
                    return new FriendRatingComparer();
                default:
                    return new UserNameComparer();
            }
        }

        private Func<PublishedInfo, bool> GetPredicate(FriendFilter filter)
        {
            switch (filter)
            {
                case FriendFilter.Online:
                    return x => x.IsActive;
                case FriendFilter.Clan:
                    // The guild ID is read once, when the predicate is built, not for each user.
                    int gID = _networkManager.Client.MasterService.GuildService.Guild.Id;
                    return x => x.GuildId == gID;
                case FriendFilter.Facebook:
                    var fbFriends = _fbFriendsID;
                    // A missing FacebookId is treated as 0, so such a user matches only if the
                    // list contains 0.
                    return x => fbFriends.Contains(x.FacebookId ?? 0);
                case FriendFilter.InGame:
                    var fbFriends2 = _fbFriendsID;
                    // This is the exact complement of the Facebook filter, so users without a
                    // FacebookId pass unless the list contains 0.
                    return x => fbFriends2.Contains(x.FacebookId ?? 0) == false;
                default:
                    return x => true;
            }
        }

        private void ScheduleHalt()
        {
            _haltDisposable.Dispose();

            // If the timer fires before it is disposed, listeners receive an error message and
            // both the loading flag and the loading bar are reset.
            _haltDisposable = Observable.Timer(TimeSpan.FromSeconds(10)).Subscribe(_ =>
            {
                SimpleLogger.Logger.Log<GameFriendsLoader>("Halt friend loading: too long response");

                InvokeLoadingOver("Sorry, a loading error occurred.\nPlease try to open this list again.");

                LoadingBar.SetLoading(false);
            });
        }

        public void Dispose()
        {
            // Cancels any pending halt and drops the cells, which also empties the list that
            // listeners were given.
            _haltDisposable.Dispose();
            _items.Clear();
        }

        // COMPARERs

        private class UserNameComparer : IComparer<PublishedInfo>
        {
            public int Compare(PublishedInfo x, PublishedInfo y)
            {
                    return x.Nickname.CompareTo(y.Nickname);
            }
        }

        private class FriendDateComparer : IComparer<FriendInfoValue>
        {
            public int Compare(FriendInfoValue x, FriendInfoValue y)
            {
                // Older DateAdded sorts first, and equal dates fall back to lower XP first.
                if (x.DateAdded < y.DateAdded)
                    return -1;

                if (x.DateAdded > y.DateAdded)
                    return 1;

                if (x.User.XP < y.User.XP)
                    return -1;

                if (x.User.XP > y.User.XP)
                    return 1;

                return 0;
            }
        }

        private class FriendOnlineComparer : IComparer<PublishedInfo>
        {
            public int Compare(PublishedInfo x, PublishedInfo y)
            {
                // Inactive users sort before active ones, then lower XP before higher. A
                // Descending walk therefore lists active, highest-XP users first.
                if (!x.IsActive && y.IsActive)
                    return -1;

                if (x.IsActive && !y.IsActive)
                    return 1;

                if (x.XP < y.XP)
                    return -1;

                if (x.XP > y.XP)
                    return 1;

                return 0;
            }
        }

        private class FriendRatingComparer : IComparer<PublishedInfo>
        {
            public int Compare(PublishedInfo x, PublishedInfo y)
            {
                // Sorts ascending by Rating and breaks ties by XP.
                if(x.Rating < y.Rating)
                    return -1;

                if (x.Rating > y.Rating)
                    return 1;

                if (x.XP < y.XP)
                    return -1;

                if (x.XP > y.XP)
                    return 1;

                return 0;

            }
        }
    }
}
