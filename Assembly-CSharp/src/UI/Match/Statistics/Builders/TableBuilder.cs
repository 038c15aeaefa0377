/*
 * Base for per-mode score tables. A builder is chosen by game mode and given match results through
 * Configure. It splits the player stats into team 1 and team 2 lists, and each subclass defines
 * how a team's total score is computed.
 */
using System.Collections.Generic;
using System.Linq;
using QuaneRel;
using QuaneRel.InGame;

namespace UI.Match.Statistics.Builders
{
	public abstract class TableBuilder
	{
		private List<StatsEntry> _firstTeam;

		private List<StatsEntry> _secondTeam;

		protected MatchResults MatchResults { get; private set; }

		/// <summary>
		/// Returns this so that choosing and configuring a builder can be chained. Cached team
		/// lists are not cleared here, so call Reset before reusing a builder with other results.
		/// </summary>
		public TableBuilder Configure(MatchResults matchResults)
		{
			MatchResults = matchResults;
			return this;
		}

		public byte WinnerTeam
		{
			get
			{
				return MatchResults.WinnerTeam;
			}
		}

		public List<StatsEntry> SortedFirstTeam
		{
			get
			{
				// The filtered list is built once and cached, but it is sorted with PointComparer
				// on every read.
				if (_firstTeam == null && MatchResults.Stats != null)
				{
					_firstTeam = MatchResults.Stats.Where((StatsEntry s) => s.Team == 1).ToList();
				}
				if (_firstTeam != null)
				{
					_firstTeam.Sort(new PointComparer());
				}
				return _firstTeam;
			}
		}

		public List<StatsEntry> FirstTeam
		{
			get
			{
				// Unlike the sorted lists, this makes a fresh, unsorted copy on every read.
				return MatchResults.Stats.Where((StatsEntry s) => s.Team == 1).ToList();
			}
		}

		public List<StatsEntry> SortedSecondTeam
		{
			get
			{
				if (_secondTeam == null && MatchResults.Stats != null)
				{
					_secondTeam = MatchResults.Stats.Where((StatsEntry s) => s.Team == 2).ToList();
				}
				if (_secondTeam != null)
				{
					_secondTeam.Sort(new PointComparer());
				}
				return _secondTeam;
			}
		}

		public List<StatsEntry> SecondTeam
		{
			get
			{
				return MatchResults.Stats.Where((StatsEntry s) => s.Team == 2).ToList();
			}
		}

		public void Reset()
		{
			_firstTeam = null;
			_secondTeam = null;
		}

		public abstract int GetTotalTeamScore(byte team);

		public static TableBuilder GetTableBuilderByGameMode(GameMode mode)
		{
			TableBuilder result = null;
			switch (mode)
			{
			case GameMode.TeamFlag:
			case GameMode.GuildTeamFlag:
			case GameMode.TeamFlagPve:
				result = new CtfTableBuilder();
				break;
			case GameMode.TeamControlArea:
			case GameMode.TeamControlAreaPve:
				result = new ControlAreaTableBuilder();
				break;
			case GameMode.Team:
				result = new TeambattleTableBuilder();
				break;
			case GameMode.CastleDefense:
				result = new DestroyNexusTableBuilder();
				break;
			default:
				// Any mode without its own case uses the deathmatch builder, except the enum's
				// zero value, which uses the team-battle builder.
				if (mode == default(GameMode))
				{
					result = new TeambattleTableBuilder();
				}
				else
				{
					result = new DeathmatchTableBuilder();
				}
				break;
			}
			return result;
		}
	}
}
