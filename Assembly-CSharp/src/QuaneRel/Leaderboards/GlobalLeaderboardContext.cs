/*
 * Supplies the shared leaderboard logic with the grid under the global panel, searching the scene
 * on first request and caching it.
 */
using System;
using QuaneRel.Shared;
using UnityClient;
using UnityEngine;
using UnityEngine.UI;

namespace QuaneRel.Leaderboards
{
	/// <summary>
	/// The true flag makes any reference to this class a compile error, not a warning.
	/// </summary>
	[Obsolete("Postponed", true)]
	public class GlobalLeaderboardContext : AbstractLeaderboard
	{
		private QuaneRel.UI.Menu.Tables.LeaderboardsGridController _leaderboardGrid;

		public GlobalLeaderboardContext(INetworkManager networkManager, LeaderboardCycleCollectionHandler cycleCollectionHandler, LeaderboardsContext leaderboardsContext, QuaneRel.Utils.LastLoadTimeHandler lastLoadTimeHandler)
			: base(networkManager, cycleCollectionHandler, leaderboardsContext,lastLoadTimeHandler)
		{
		}

		public override QuaneRel.UI.Menu.Tables.LeaderboardsGridController LeaderboardGrid
		{
			get
			{
				// A null result is searched again on the next call, so only a found grid is
				// cached.
				if (_leaderboardGrid == null)
				{
					_leaderboardGrid = GameObject.Find("Panel - Global").GetComponentInChildren<QuaneRel.UI.Menu.Tables.LeaderboardsGridController>();
				}
				return _leaderboardGrid;
			}
		}
	}
}
