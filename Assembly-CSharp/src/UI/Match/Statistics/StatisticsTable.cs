using QuaneRel.Socials;
using UnityClient;

namespace UI.Match.Statistics
{
	/// <summary>
	/// Plain results table of the match interface.
	/// </summary>
	public class StatisticsTable : TableHandler
	{
		public StatisticsTable(INetworkManager networkManager, GCManager gcManager)
			: base(networkManager, gcManager)
		{
		}
	}
}
