using QuaneRel;
using QuaneRel.Socials;
using UnityClient;

namespace UI.Match.Statistics
{
	/// <summary>
	/// Table of the final results, shown when the master server sends them.
	/// </summary>
	public class MatchTableHandler : TableHandler
	{
		public MatchTableHandler(INetworkManager networkManager, GCManager gcManager)
			: base(networkManager, gcManager)
		{
			NetworkManager.Client.MasterService.OnMatchResultsReceived += MasterService_OnMatchResultsReceived;
		}

		private void MasterService_OnMatchResultsReceived(MatchResults matchResults)
		{
			ShowResults(matchResults, true);
		}

		public override void Destroy()
		{
			base.Destroy();
			NetworkManager.Client.MasterService.OnMatchResultsReceived -= MasterService_OnMatchResultsReceived;
		}
	}
}
