/*
 * Turns a MatchResults into a two-team table that the UI binds to. ShowResults picks a
 * TableBuilder for the game mode, configures it with the results, then refills each team's row
 * collection with one ResultPlayerInfoContext per sorted entry. After that it sets both team
 * totals and the visibility flag. The totals and the flag live in Property objects, and the rows
 * live in Collections. Derived handlers call ShowResults when results arrive and Destroy when the
 * table is torn down.
 */
using System.Collections.Generic;
using EZData;
using QuaneRel;
using QuaneRel.Socials;
using UI.Match.Statistics.Builders;
using UI.Menu.MatchResult;
using UnityClient;

namespace UI.Match.Statistics
{
	/// <summary>
	/// Results table of a match: one row per player of each team, sorted by points, and the two
	/// team totals as the game mode counts them.
	/// </summary>
	public class TableHandler : Context
	{
		protected readonly INetworkManager NetworkManager;

		private readonly Collection<ResultPlayerInfoContext> _privateFirstTeam = new Collection<ResultPlayerInfoContext>();
		private readonly Collection<ResultPlayerInfoContext> _privateSecondTeam = new Collection<ResultPlayerInfoContext>();
		private readonly Property<int> _privateFirstTeamScoreProperty = new Property<int>();
		private readonly Property<int> _privateSecondTeamScoreProperty = new Property<int>();
		private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

		public TableHandler(INetworkManager networkManager, GCManager gcManager)
		{
			NetworkManager = networkManager;
		}

		/// <summary>
		/// The results last shown.
		/// </summary>
		public MatchResults MatchResults { get; private set; }

		public Collection<ResultPlayerInfoContext> FirstTeam
		{
			get { return _privateFirstTeam; }
		}

		public Collection<ResultPlayerInfoContext> SecondTeam
		{
			get { return _privateSecondTeam; }
		}

		/// <summary>
		/// The mode of the running game decides the table; once the game is over, the mode of the
		/// results does.
		/// </summary>
		public void ShowResults(MatchResults matchResults, bool visible)
		{
			MatchResults = matchResults;
			var game = NetworkManager.Client.GameService.CurrentGame;
			var builder = TableBuilder.GetTableBuilderByGameMode(game != null ? game.GameType : matchResults.GameMode)
				.Configure(matchResults);

			Fill(FirstTeam, builder.SortedFirstTeam);
			Fill(SecondTeam, builder.SortedSecondTeam);
			// Team ids 1 and 2 map to the first and second side of the table, matching the
			// SortedFirstTeam and SortedSecondTeam lists filled just above.
			FirstTeamScore = builder.GetTotalTeamScore(1);
			SecondTeamScore = builder.GetTotalTeamScore(2);
			Visible = visible;
		}

		public virtual void Destroy()
		{
			Visible = false;
			// Only the rows are emptied here, while MatchResults and both team scores keep their
			// last values until the next ShowResults.
			FirstTeam.Clear();
			SecondTeam.Clear();
		}

		private void Fill(Collection<ResultPlayerInfoContext> rows, List<StatsEntry> stats)
		{
			// The rows are cleared before the null check, so a missing team list leaves that side
			// empty instead of still showing the previous rows.
			rows.Clear();
			if (stats == null)
			{
				return;
			}

			foreach (var entry in stats)
			{
				rows.Add(new ResultPlayerInfoContext(NetworkManager, entry));
			}
		}

		public Property<int> FirstTeamScoreProperty
		{
			get { return _privateFirstTeamScoreProperty; }
		}

		public int FirstTeamScore
		{
			get { return FirstTeamScoreProperty.GetValue(); }
			set { FirstTeamScoreProperty.SetValue(value, false); }
		}

		public Property<int> SecondTeamScoreProperty
		{
			get { return _privateSecondTeamScoreProperty; }
		}

		public int SecondTeamScore
		{
			get { return SecondTeamScoreProperty.GetValue(); }
			set { SecondTeamScoreProperty.SetValue(value, false); }
		}

		public Property<bool> VisibleProperty
		{
			get { return _privateVisibleProperty; }
		}

		public bool Visible
		{
			get { return VisibleProperty.GetValue(); }
			set { VisibleProperty.SetValue(value, false); }
		}
	}
}
