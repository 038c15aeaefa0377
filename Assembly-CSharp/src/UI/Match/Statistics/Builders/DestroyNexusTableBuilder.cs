/*
 * Reads a team's score straight from the nexus-destroyed array, indexed by team number, or logs
 * and returns -1 when the results or the array are null or empty.
 */
using UnityEngine;

namespace UI.Match.Statistics.Builders
{
	public class DestroyNexusTableBuilder : TableBuilder
	{
		public override int GetTotalTeamScore(byte team)
		{
			if (base.MatchResults == null || base.MatchResults.TeamToOppositeNexusesDestroyed == null || base.MatchResults.TeamToOppositeNexusesDestroyed.Length == 0)
			{
				Debug.Log("MatchResults.TeamToOppositeNexusesDestroyed has wrong value");
				return -1;
			}
			return base.MatchResults.TeamToOppositeNexusesDestroyed[team];
		}
	}
}
