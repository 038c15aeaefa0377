using System.Collections.Generic;
using QuaneRel;

namespace UI.Match.Statistics.Builders
{
	/// <summary>
	/// Orders players by points, most first: the XP earned in the match, then kills.
	/// </summary>
	public class PointComparer : IComparer<StatsEntry>
	{
		public int Compare(StatsEntry x, StatsEntry y)
		{
			var byXp = y.UserXP.CompareTo(x.UserXP);
			return byXp != 0 ? byXp : y.Kills.CompareTo(x.Kills);
		}
	}
}
