/*
 * Runs player searches and turns the results into UserCellContext rows in the shared table,
 * marking friends. It uses the same guard as the guild searcher: _searching blocks overlapping
 * searches until OnSearchOver fires. A ten-second halt timer bumps _searchId so that a late reply
 * fails the captured-id check. LoadingBar and WindowEventManager come from injection and must be
 * set before a search starts or a row is clicked.
 */
using System;
using System.Linq;
using QuaneRel.Client.Serialization;
using QuaneRel.UI.Menu;
using QuaneRel.UI.Menu.Tables;
using UniRx;
using UnityClient;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuaneRel.Contexts.UserProfile.Search
{
    public class UserSearcher : AbstractSearcher, IDisposable
    {
        private class UserNameComparer : System.Collections.Generic.IComparer<Db.Model.Entities.User.PublishedInfo>
        {
            public int Compare(Db.Model.Entities.User.PublishedInfo x, Db.Model.Entities.User.PublishedInfo y)
            {
                // Ascending by Nickname with the culture-sensitive string.CompareTo.
                return x.Nickname.CompareTo(y.Nickname);
            }
        }

        private class UserXPComparer : System.Collections.Generic.IComparer<Db.Model.Entities.User.PublishedInfo>
        {
            public int Compare(Db.Model.Entities.User.PublishedInfo x, Db.Model.Entities.User.PublishedInfo y)
            {
                // Descending: higher XP sorts first.
                if (x.XP >   y.XP) return -1;
                if (x.XP <   y.XP) return 1;
                return 0;
            }
        }

        /// <summary>
        /// Set while a search runs; requests made meanwhile are dropped.
        /// </summary>
        private bool    _searching;
        private int     _searchId;
        private readonly INetworkManager _networkManager;
        private IDisposable _haltDisposable = Disposable.Empty;

        [Ninject.Inject] public WindowEventManager WindowEventManager   { get; set; }
        [Ninject.Inject] public ActionsPopup       ActionsPopup         { get; set; }
        [Ninject.Inject] public LoadingBarContext  LoadingBar           { get; set; }

        public UserSearcher(INetworkManager networkManager)
        {
            _networkManager = networkManager;
            // Every InvokeSearchOver, including the halt timer's, clears _searching so the next
            // search can start.
            OnSearchOver += mes => _searching = false;
        }

        public override void Search(string pattern)
        {
            if (_searching) return;
            SimpleLogger.Logger.Log("Search: "+pattern);
            
            LatestPattern = pattern;
            Table.Clear();
            _searching = true;
            LoadingBar.SetLoading(true);
            
            ScheduleHalt();
            var searchId = _searchId;

            _networkManager.Client.MasterService.FindMatchingUsers(pattern).OnReceived += res =>
            {
                // Ignores replies after a halt or an ended search; otherwise cancels the halt
                // timer before handling the reply.
                if (!_searching || searchId != _searchId) return;
                _haltDisposable.Dispose();
                
                if (res.HasResult)
                {
                    // Sorted by nickname with no row limit, since i+1 never equals 0.
                    FillResult(res.Result, 0, new UserNameComparer()); 
                }
                else
                {
                    SimpleLogger.Logger.Log<OrdenSearcher>(SimpleLogger.Logger.Level.Error, "Search user Error: " + pattern);
                    InvokeSearchOver(Language.Get("SEARCH_SERVER_ERROR"));
                }
                LoadingBar.SetLoading(false);
            };
        }

        public override void SearchDefault()
        {
            if (_searching) return;
            SimpleLogger.Logger.Log("SearchDefault");
            
            LatestPattern = String.Empty;
            Table.Clear();
            _searching = true;
            LoadingBar.SetLoading(true);

            Observable.Timer(TimeSpan.FromMilliseconds(850)).Subscribe(_ =>
            {
                // The halt timer and captured id are set after the 850 ms delay, so the ten
                // seconds count from the request. SearchRecommendations arms them before the delay
                // instead.
                ScheduleHalt();
                var searchId = _searchId;
                // Same request as SearchRecommendations except the flag is false; only the first
                // 50 rows in server order are shown.
                _networkManager.Client.MasterService.GetUsersByXP(105, false).OnReceived += res =>
                {
                    if (!_searching || searchId != _searchId) return;
                    _haltDisposable.Dispose();
                
                    if (res.HasResult)
                    {
                        FillResult(res.Result,50);
                    }
                    else
                    {
                        SimpleLogger.Logger.Log<UserSearcher>(SimpleLogger.Logger.Level.Error, "Search user top Error");
                        InvokeSearchOver(Language.Get("SEARCH_SERVER_ERROR"));
                    }
                    LoadingBar.SetLoading(false);
                };
            });
        }

        public override void SearchRecommendations()
        {
            if (_searching) return;
            SimpleLogger.Logger.Log("SearchRecommendations");
            
            LatestPattern = String.Empty;
            Table.Clear();
            _searching = true;
            LoadingBar.SetLoading(true);
            
            ScheduleHalt();
            var searchId = _searchId;

            Observable.Timer(TimeSpan.FromMilliseconds(850)).Subscribe(_ =>
            {
                _networkManager.Client.MasterService.GetUsersByXP(105,true).OnReceived += res =>
                {
                    if (!_searching || searchId != _searchId) return;
                    _haltDisposable.Dispose();

                    if (res.HasResult)
                    {
                        FillResult(res.Result,50);
                    }
                    else
                    {
                        SimpleLogger.Logger.Log<OrdenSearcher>(SimpleLogger.Logger.Level.Error, "Search user recommendations Error");
                        InvokeSearchOver(Language.Get("SEARCH_SERVER_ERROR"));
                    }
                    LoadingBar.SetLoading(false);
                };
            });
        }

        private void FillResult(Db.Model.Entities.User.PublishedInfo[] rawResult, int maxLines = 0, System.Collections.Generic.IComparer<Db.Model.Entities.User.PublishedInfo> comparer = null)
        {
            if (rawResult.Length > 0)
            {
                if (comparer != null) Array.Sort(rawResult,comparer);
                // Friend ids are read once per fill. A row whose user id is among them shows
                // "Friend", others an empty status, while every row is built as Stranger.
                var myFriendIds = _networkManager.Client.MasterService.FriendService.Friends.Select(x => x.User.Id).ToList();
                for (int i = 0, count = rawResult.Length; i < count; i++)
                {
                    var data = new UserCellData(rawResult[i], UserCellData.MemberStatus.Stranger,i+1);
                    // Clicking a row pushes its raw user data to OpenActualUserProfileQuery.
                    var context = new UserCellContext(cell =>
                    {
                        WindowEventManager.OpenActualUserProfileQuery.OnNext(cell.Data.rawData);
                    });
                    context.SetData(data);
                    context.SimpleStatusText = myFriendIds.Contains(rawResult[i].Id) ? "Friend" : string.Empty;
                    Table.AddItem(context);
                    
                    // Stops once rank maxLines is added, e.g. 50 of 80 rows; with maxLines 0 every
                    // row is added.
                    if(i+1 == maxLines) break;
                }
                
                // An empty message signals success; an empty array reports the localized no-users
                // text instead.
                InvokeSearchOver(string.Empty);
            }
            else
            {
                InvokeSearchOver(Language.Get("SEARCH_NO_USERS"));
            }
        }

        private void ScheduleHalt()
        {
            _haltDisposable.Dispose();

            // Fires once after ten seconds: bumps _searchId, reports a server error (which clears
            // _searching), and hides the loading bar.
            _haltDisposable = Observable.Timer(TimeSpan.FromSeconds(10)).Subscribe(_ =>
            {
                SimpleLogger.Logger.Log<UserSearcher>("Halt user search: too long response");
                _searchId++;
                InvokeSearchOver(Language.Get("SEARCH_SERVER_ERROR"));
                LoadingBar.SetLoading(false);
            });
        }

        /// <summary>
        /// Cancels only a pending halt timer; a delayed request whose 850 ms timer is still running
        /// is still sent.
        /// </summary>
        public void Dispose()
        {
            _haltDisposable.Dispose();
        }

    }
}
