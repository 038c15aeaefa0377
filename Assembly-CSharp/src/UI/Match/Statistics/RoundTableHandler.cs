using System;
using QuaneRel;
using QuaneRel.Client;
using QuaneRel.Events.Game;
using QuaneRel.Socials;
using UnityClient;
using UnityClient.Common;

namespace UI.Match.Statistics
{
	/// <summary>
	/// Table of the last round's results, shown between the rounds of a protect-the-king match with
	/// a countdown of the pause before the next round.
	/// </summary>
	public class RoundTableHandler : TableHandler
	{
		private MatchResults _roundResults;

		public RoundTableHandler(INetworkManager networkManager, GCManager gcManager, ITimer timer)
			: base(networkManager, gcManager)
		{
			Timer = timer;
			Timer.EnableStringReloading = true;
			Timer.OnElapsed += Close;
			NetworkManager.Client.GameService.OnRoundResultsReceived += GameService_OnRoundResultsReceived;
			NetworkManager.Client.GameService.OnGameStarted += GameService_OnGameStarted;
		}

		public ITimer Timer { get; private set; }

		private void GameService_OnGameStarted()
		{
			_roundResults = null;
			NetworkManager.Client.GameService.CurrentGame.OnTeamPTKRoundStateChanged += CurrentGame_OnTeamPTKRoundStateChanged;
		}

		private void GameService_OnRoundResultsReceived(MatchResults matchResults)
		{
			_roundResults = matchResults;
		}

		/// <summary>
		/// The pause between rounds comes from the static data, in milliseconds.
		/// </summary>
		private void CurrentGame_OnTeamPTKRoundStateChanged(QuaneRelGame sender, TeamPTKEvent args)
		{
			if (args.RoundBegins)
			{
				Close();
				return;
			}

			if (_roundResults != null)
			{
				ShowResults(_roundResults, true);
				Timer.Run(TimeSpan.FromMilliseconds(NetworkManager.Client.StaticData.ProtectTheKingEndPauseBetweenRounds));
			}
		}

		private void Close()
		{
			Timer.Stop();
			Visible = false;
		}

		public override void Destroy()
		{
			Close();
			base.Destroy();
			var game = NetworkManager.Client.GameService.CurrentGame;
			if (game != null)
			{
				game.OnTeamPTKRoundStateChanged -= CurrentGame_OnTeamPTKRoundStateChanged;
			}
		}
	}
}
