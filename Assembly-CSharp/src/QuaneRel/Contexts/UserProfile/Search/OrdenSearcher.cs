/*
 * Runs guild searches and turns the results into ClanCellContext rows in the shared table. Each
 * search entry point returns at once while _searching is set; otherwise it clears the table, shows
 * the loading indicator and arms a ten-second halt timer. A reply is handled only if the search is
 * still running and its captured id still equals _searchId. Every outcome ends in
 * InvokeSearchOver, whose handler registered in the constructor clears _searching. TableCellPopup
 * and OrdenMemberManager must be set before results arrive.
 */
using System;
using QuaneRel.Client.Serialization;
using static QuaneRel.Db.Model.Entities.Guild;
using QuaneRel.UI.Menu.Tables;
using UniRx;
using UnityClient;
using UnityEngine.UI;

namespace QuaneRel.Contexts.UserProfile.Search
{
    public class OrdenSearcher : AbstractSearcher, IDisposable
    {
        /// <summary>
        /// While true, new search requests are dropped, not queued.
        /// </summary>
        private bool _searching;
        /// <summary>
        /// Changed only by the halt timer, so a reply to a timed-out search no longer matches its
        /// captured id.
        /// </summary>
        private int _searchId;
        private readonly INetworkManager _networkManager;
        private IDisposable _haltDisposable = Disposable.Empty;

        private class OrdenNameComparer : System.Collections.Generic.IComparer<PublishedInfo>
        {
            public int Compare(PublishedInfo x, PublishedInfo y)
            {
                return x.Name.CompareTo(y.Name);
            }
        }

        private class OrdenXPComparer : System.Collections.Generic.IComparer<PublishedInfo>
        {
            public int Compare(PublishedInfo x, PublishedInfo y)
            {
                // Descending: the guild with more XpSum sorts first.
                if (x.XpSum >   y.XpSum) return -1;
                if (x.XpSum <   y.XpSum) return 1;
                return 0;
            }
        }
        
        private class OrdenJoinabilityComparer : System.Collections.Generic.IComparer<PublishedInfo>
        {
            public int Compare(PublishedInfo x, PublishedInfo y)
            {
                // Ascending Status first. On a tie where both have Members, fewer members sort
                // first, then higher XpSum first. Otherwise the side with Members comes first: x
                // with null Members against y with three members returns 1, placing x after y.
                if (x.Status < y.Status) return -1;
                if (x.Status > y.Status) return 1;
                if (x.Members != null && y.Members != null)
                {
                    if (x.Members.Length < y.Members.Length) return -1;
                    if (x.Members.Length > y.Members.Length) return 1;
                    if (x.XpSum > y.XpSum) return -1;
                    if (x.XpSum < y.XpSum) return 1;
                    return 0;
                }

                if (x.Members == null && y.Members == null) return 0;
                if (y.Members == null) return -1;
                return 1;
            }
        }

        public OrdenSearcher(INetworkManager networkManager)
        {
            _networkManager = networkManager;
            // Any InvokeSearchOver, whether from a reply, the halt timer or an empty result, ends
            // the search state here.
            OnSearchOver += mes => _searching = false;
        }

        public TableCellPopup       TableCellPopup { get; set; }
        public OrdenMemberManager   OrdenMemberManager { get; set; }

        public override void Search(string pattern)
        {
            if (_searching) return;
            
            SimpleLogger.Logger.Log("Search: " + pattern);
            
            LatestPattern = pattern;
            Table.Clear();
            _searching = true;
            LoadingManager.singleton.SetLoading(true);

            ScheduleHalt();
            var searchId = _searchId;

            _networkManager.Client.MasterService.GuildService.FindMatchingGuilds(pattern).OnReceived += res =>
            {
                // Drops replies that come after a halt or after the search ended; otherwise
                // cancels the halt so it cannot report an error for a search that already
                // answered.
                if (!_searching || searchId != _searchId) return;
                _haltDisposable.Dispose();

                if (res.HasResult)
                {
                    // maxLines 0 never equals i+1, so every match is shown, sorted by name.
                    FillResult(res.Result, 0, new OrdenNameComparer());
                }
                else
                {
                    SimpleLogger.Logger.Log<OrdenSearcher>(SimpleLogger.Logger.Level.Error, "Clan search Error: " + pattern);
                    InvokeSearchOver(Language.Get("SEARCH_SERVER_ERROR"));
                }
                LoadingManager.singleton.SetLoading(false);
            };
        }

        public override void SearchDefault()
        {
            if (_searching) return;
            
            SimpleLogger.Logger.Log("SearchDefault");
            
            LatestPattern = String.Empty;
            Table.Clear();
            _searching = true;
            LoadingManager.singleton.SetLoading(true);

            ScheduleHalt();
            var searchId = _searchId;

            // The halt timer above is already running, so its ten seconds include this 850 ms
            // delay.
            Observable.Timer(TimeSpan.FromMilliseconds(850)).Subscribe(_ =>
            {
                _networkManager.Client.MasterService.GuildService.GetGuildsTop().OnReceived += res =>
                {
                    if (!_searching || searchId != _searchId) return;
                    _haltDisposable.Dispose();

                    if (res.HasResult)
                    {
                        // No comparer: server order is kept, capped at 50 rows.
                        FillResult(res.Result,50);
                    }
                    else
                    {
                        SimpleLogger.Logger.Log<OrdenSearcher>(SimpleLogger.Logger.Level.Error, "Search clan top Error");
                        InvokeSearchOver(Language.Get("SEARCH_SERVER_ERROR"));
                    }
                    LoadingManager.singleton.SetLoading(false);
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
            LoadingManager.singleton.SetLoading(true);

            Observable.Timer(TimeSpan.FromMilliseconds(850)).Subscribe(_ =>
            {
                // Here the halt timer and captured id are set after the delay, so the ten seconds
                // count from the request.
                ScheduleHalt();
                var searchId = _searchId;
                _networkManager.Client.MasterService.GuildService.GetGuildJoinRecommendations().OnReceived += res =>
                {
                    if (!_searching || searchId != _searchId) return;
                    _haltDisposable.Dispose();

                    if (res.HasResult)
                    {
                        FillResult(res.Result,50);
                    }
                    else
                    {
                        SimpleLogger.Logger.Log<OrdenSearcher>(SimpleLogger.Logger.Level.Error, "Search clan recommendations Error");
                        InvokeSearchOver(Language.Get("SEARCH_SERVER_ERROR"));
                    }
                    LoadingManager.singleton.SetLoading(false);
                };
            });
        }

        /// <summary>
        /// Refreshes rows tied to the player's guild: every item is cast to ClanCellContext, and
        /// those marked IsLocal or carrying the current guild's Id get Update().
        /// </summary>
        public void UpdateLocalOrden()
        {
            int id = _networkManager.Client.MasterService.GuildService.Guild.Id;
            
            int count = Table.Items.Count;
            for (int i = 0; i < count; i++)
            {
                var item = (ClanCellContext)Table.Items.GetItem(i);
                if (!item.IsLocal)
                {
                    if (item.Data.rawData.Id != id) continue;
                }
                item.Update();
            }
        }

        private void FillResult(PublishedInfo[] rawResult, int maxLines = 0, System.Collections.Generic.IComparer<PublishedInfo> comparer = null)
        {
            // Sorts rawResult in place when a comparer is given, then adds one row per entry with
            // a 1-based rank; with maxLines 50 and 80 entries it stops after rank 50. A non-empty
            // result reports an empty message, an empty one the localized no-clans text.
            if (rawResult.Length > 0)
            {
                if (comparer != null) Array.Sort(rawResult,comparer);
                for (int i = 0, count = rawResult.Length; i < count; i++)
                {
                    var data = new ClanCellData(rawResult[i],i+1);
                    var context = new ClanCellContext(TableCellPopup,OrdenMemberManager);
                    context.SetData(data);
                    Table.AddItem(context);
                    
                    if(i+1 == maxLines) break;
                }
                
                InvokeSearchOver(string.Empty);
            }
            else
            {
                InvokeSearchOver(Language.Get("SEARCH_NO_CLANS"));
            }
        }

        private void ScheduleHalt()
        {
            _haltDisposable.Dispose();
            
            // Fires once after ten seconds: bumps _searchId so the pending reply is ignored,
            // reports a server error (which clears _searching), and hides the loading indicator.
            _haltDisposable = Observable.Timer(TimeSpan.FromSeconds(10)).Subscribe(_ =>
            {
                SimpleLogger.Logger.Log<OrdenSearcher>("Halt clan search: too long response");
                _searchId++;
                InvokeSearchOver(Language.Get("SEARCH_SERVER_ERROR"));
                LoadingManager.singleton.SetLoading(false);
            });
        }
        /// <summary>
        /// Cancels only the halt timer; a request waiting on its 850 ms timer is still sent.
        /// </summary>
        public void Dispose()
        {
            _haltDisposable.Dispose();
        }
    }
}
