/*
 * Loads either a ranked user top or a nickname search from the master service into a table, with
 * at most one request in flight. Both entry points set _loading, clear the table, show the loading
 * bar and arm a 10-second halt timer. Each response handler drops itself if loading has ended or
 * the load id has moved on; otherwise it cancels the halt, fills the table through FillResult
 * (sorted by rating, then XP) and hides the bar. A halt bumps _loadId, so a response that arrives
 * later is ignored.
 */
using UnityClient;
using System;
using System.Collections.Generic;
using QuaneRel.Db.Model.Entities;
using Ninject;
using UniRx;
using PublishedInfo = QuaneRel.Db.Model.Entities.User.PublishedInfo;

namespace QuaneRel.Contexts.TopScreen {
	public class UserTopHandler : AbstractTop,IDisposable {

		/// <summary>
		/// Blocks new Search or RetrieveTop calls; it is only cleared by the OnLoadingOver handler
		/// registered in the constructor.
		/// </summary>
		bool _loading;
		/// <summary>
		/// Generation counter. Each request captures its value, and the halt timer increments it to
		/// invalidate late responses.
		/// </summary>
		int _loadId;

		readonly INetworkManager _networkManager;
		readonly QuaneRel.Utils.LastLoadTimeHandler _lastLoadTimeHandler;
		readonly UnityClient.UI.IWindowsHandler _windowsHandler;
		readonly WindowEventManager _windowEventManager;

		public UserTopHandler(INetworkManager networkManager,
							 UnityClient.UI.IWindowsHandler windowsHandler,
							 QuaneRel.Utils.LastLoadTimeHandler lastLoadTimeHandler,
							 WindowEventManager windowEventManager) {

			_networkManager = networkManager;
			_windowsHandler = windowsHandler;
			_windowEventManager = windowEventManager;
			_lastLoadTimeHandler = lastLoadTimeHandler;

			// The response handlers never reset _loading themselves; it is cleared here when
			// loading-over is raised.
			OnLoadingOver += res => {
				_loading = false;
			};
		}

		public override bool IsRecentlyLoaded {
            get {
				// Counts as recently loaded while the last-load-time handler refuses another load.
				return !_lastLoadTimeHandler.CanLoad;
			}
		}

		public bool LocalCountryFilter {
			get;
			set;
		}

		[Inject]
		public global::LoadingBarContext LoadingBar {
			get;
			set;
		}

		void OnCellPressed(UI.Menu.Tables.UserCellContext userCell) {
			_windowEventManager.OpenActualUserProfileQuery.OnNext (userCell.Data.rawData);
			_windowsHandler.ShowWindowByName(UnityClient.UI.WindowType.StatPanel, true);
		}

		List<UI.Menu.Tables.UserCellContext> _content = new List<UI.Menu.Tables.UserCellContext>();
		IDisposable _haltDisposable = Disposable.Empty;

		public override void Search(string pattern) {
			if (_loading)
				return;
			LatestPattern = pattern;
			TableContext.Clear();
			_loading = true;
			LoadingBar.SetLoading (true);
			ScheduleHalt ();
			// Example: the halt fires at 10 s and moves _loadId from 0 to 1, so a response
			// carrying the captured 0 is discarded.
			var loadId = _loadId;

			_networkManager.Client.MasterService.FindMatchingUsers(pattern).OnReceived += res => {
				if (!_loading || loadId != _loadId)
					return;

				_haltDisposable.Dispose();

				if (res.HasResult) {
					PublishedInfo[] result;
					// The country filter is applied client-side, comparing each result with the
					// current user's country.
					if (LocalCountryFilter) {
						string locCountry = _networkManager.Client.User.DbEntity.Country;
						result = Array.FindAll(res.Result, (PublishedInfo x) => x.Country == locCountry);
					} else {
						result = res.Result;
					}
					// A maxLines of 0 means no cap, since i + 1 never equals 0.
					FillResult (result, 0, new UserRatingComparer());
				} else {
					SimpleLogger.Logger.Log<UserTopHandler>(SimpleLogger.Logger.Level.Error, "Search user Error: " + pattern);
					InvokeLoadingOver (Language.Get ("SEARCH_SERVER_ERROR", "localization"));
				}
				LoadingBar.SetLoading (false);
			};
		}

		public override void RetrieveTop() {
			if (_loading)
				return;
            SimpleLogger.Logger.Log("Retrieve user top");

			LatestPattern = string.Empty;
			TableContext.Clear();
			_loading = true;
			LoadingBar.SetLoading (true);

			// The request waits 850 ms, and the halt timer is armed only once that delay ends.
			Observable.Timer(TimeSpan.FromMilliseconds(850D)).Subscribe(_ => {
				ScheduleHalt ();
				var loadId = _loadId;
			
				// Asks for 110 users but FillResult shows at most 100. The load time is stamped
				// only for a non-empty result.
				_networkManager.Client.MasterService.GetUsersByXP(110, LocalCountryFilter).OnReceived += res => {
					if (!_loading || loadId != _loadId)
						return;

					_haltDisposable.Dispose();

					if (res.HasResult) {
						if (res.Result.Length > 0) {
							_lastLoadTimeHandler.SetLastLoadTimeToNow ();
						}
						FillResult (res.Result, 100, new UserRatingComparer());
					} else {
						SimpleLogger.Logger.Log<UserTopHandler>(SimpleLogger.Logger.Level.Error, $"Retrieve user top Error (country = {LocalCountryFilter})");
						InvokeLoadingOver (Language.Get ("TOP_LOAD_SERVER_ERROR", "localization"));
					}
					LoadingBar.SetLoading (false);
				};
			});
		}



		/// <summary>
		/// Sorts rawResult in place. Rank and maxLines use the sorted index, so a skipped empty
		/// nickname leaves a rank gap and still counts toward the cap.
		/// </summary>
		void FillResult(PublishedInfo[] rawResult , int maxLines = 0, IComparer<PublishedInfo> comparer = null) {
			if (rawResult.Length > 0) {
				if(comparer != null) {
					Array.Sort(rawResult, comparer);
				}
				_content.Clear ();
				var items = new List<UI.Menu.Tables.LineListItemContext>();
				for (int i = 0, length = rawResult.Length; i < length; i++) {
                    if (String.IsNullOrEmpty(rawResult[i].Nickname)) {
                        continue;
                    }
					var data = new QuaneRel.UI.Menu.Tables.UserCellData(rawResult[i], QuaneRel.UI.Menu.Tables.UserCellData.MemberStatus.Stranger, i + 1) ;
					var context = new UI.Menu.Tables.UserCellContext(OnCellPressed);
					context.SetData(data);
					items.Add(context);
					_content.Add(context);
					if (i+1 == maxLines)
						break;
				}

				TableContext.FillTable(items.ToArray());
				// An empty message is passed when rows exist; otherwise a "no users" text is
				// passed.
				string noUserPram = items.Count > 0 ? string.Empty : Language.Get("SEARCH_NO_USERS", "localization");
				items.Clear ();
				InvokeLoadingOver (noUserPram);
				RaiseDataRetriveAndFilled (_content);
			} else {
				InvokeLoadingOver (Language.Get ("SEARCH_NO_USERS", "localization"));
			}
		}

		void ScheduleHalt() {
			// Cancels any pending halt so that only one timer is live.
			_haltDisposable.Dispose();
			_haltDisposable = Observable.Timer (TimeSpan.FromSeconds (10d)).Subscribe (_ => {
				SimpleLogger.Logger.Log<UserTopHandler>("Halt user top-retrieve/search: too long response");
				_loadId++;
                InvokeLoadingOver (Language.Get ("TOP_LOAD_SERVER_ERROR", "localization"));
				LoadingBar.SetLoading (false);
			});
		}

		public void Dispose () {
			_haltDisposable.Dispose ();
		}

		private class UserRatingComparer : IComparer<PublishedInfo> {

			/// <summary>
			/// Sorts in descending order: a Rating of 5 against 3 returns -1, putting 5 first.
			/// Equal ratings fall back to higher XP first.
			/// </summary>
			public int Compare(PublishedInfo x, PublishedInfo y) {
				if (x.Rating > y.Rating)
					return -1;
				else if (x.Rating < y.Rating)
					return 1;
				else {
					if (x.XP > y.XP)
						return -1;
					else if (x.XP < y.XP)
						return 1;
					else
						return 0;
				}
			}
		}
	}
}
