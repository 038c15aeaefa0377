/*
 * A team's score is its players' kills plus assists; two players with 3+2 and 1+0 give 6, and an
 * empty team on either side gives 0.
 */
using System.Linq;
using QuaneRel;

namespace UI.Match.Statistics.Builders
{
	public class TeambattleTableBuilder : TableBuilder
	{
		public override int GetTotalTeamScore(byte team)
		{
			if (team > 2 || SortedFirstTeam == null || SortedSecondTeam == null || !SortedFirstTeam.Any() || !SortedSecondTeam.Any())
			{
				return 0;
			}
			return ((team != 1) ? SortedSecondTeam : SortedFirstTeam).Sum((StatsEntry stats) => stats.Kills + stats.Assists);
		}
	}
}
