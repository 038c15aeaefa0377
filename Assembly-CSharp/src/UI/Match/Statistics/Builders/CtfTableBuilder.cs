/*
 * Scores a capture-the-flag team as the sum of its players' delivered flags, or 0 when team is
 * above 2 or either team list is null or empty.
 */
using System.Linq;
using QuaneRel;
using UnityEngine;

namespace UI.Match.Statistics.Builders
{
	public class CtfTableBuilder : TableBuilder
	{
		public override int GetTotalTeamScore(byte team)
		{
			if (team > 2 || SortedFirstTeam == null || SortedSecondTeam == null || !SortedFirstTeam.Any() || !SortedSecondTeam.Any())
			{
				return 0;
			}
			int deliveredFlags = 0;
			// Team 1 reads the first team; any other team, including 0, reads the second.
			foreach (StatsEntry item in (team != 1) ? SortedSecondTeam : SortedFirstTeam)
			{
				deliveredFlags += item.FlagsDelivered;
			}
			Debug.Log(team + "team have deliveredFlags = " + deliveredFlags);
			return deliveredFlags;
		}
	}
}
