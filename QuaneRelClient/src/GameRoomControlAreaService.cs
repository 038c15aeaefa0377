/*
 * Tracks which team holds the control area and each team's remaining seconds. A team-changed event
 * stores both teams' counts from the server, zeroes both stopwatches and starts only the
 * controlling team's. That team's count then drains locally until the next event, while the other
 * team's count stays fixed.
 */
namespace QuaneRel.Client
{
	using System;
	using System.Diagnostics;

	using ExitGames.Client.Photon;

	using QuaneRel.Client.Guild;
	using QuaneRel.Client.Serialization;
	using QuaneRel.Events.Game;
	using QuaneRel.Shared;

	public class GameRoomControlAreaService : IPhotonEventsHandler
	{
		private readonly Stopwatch _team1Stopwatch = new Stopwatch();
		private readonly Stopwatch _team2Stopwatch = new Stopwatch();

		public byte ControlTeam { get; private set; }

		public int SecondsForTeam1
		{
			get
			{
				return GetSecondsForTeam(_secondsForTeam1Stored, _team1Stopwatch);
			}
		}

		private int _secondsForTeam1Stored, _secondsForTeam2Stored;
		public int SecondsForTeam2
		{
			get
			{
				return GetSecondsForTeam(_secondsForTeam2Stored, _team2Stopwatch);
			}
		}

		/// <summary>
		/// Stored value minus whole elapsed seconds, floored at zero: stored 30 with 12.7 s elapsed
		/// gives 18, and with 45 s elapsed gives 0.
		/// </summary>
		private int GetSecondsForTeam(int stored, Stopwatch sw)
		{
			return Math.Max(0, stored - (int)sw.Elapsed.TotalSeconds);
		}

		public event TypedEventHandler<GameRoomControlAreaService, byte> OnControlTeamChanged;

		public event TypedEventHandler<GameRoomControlAreaService> OnSynchronized;

		bool IPhotonEventsHandler.TryHandleEvent(EventData photonEvent)
		{
			var evCode = photonEvent.Code;
			switch (evCode)
			{
				case (byte)Events.Game.EventCode.ControlAreaTeamChanged:
					var ev = photonEvent.Event<ControlAreaTeamChangedEvent>();

					_secondsForTeam1Stored = ev.SecondsForTeam1;
					_secondsForTeam2Stored = ev.SecondsForTeam2;
					_team1Stopwatch.Reset();
					_team2Stopwatch.Reset();
					// Raised before ControlTeam changes, so these handlers see the new counts
					// together with the previous team.
					OnSynchronized.Raise(this);

					ControlTeam = ev.ControlTeam;
					// Any value other than 1 starts team 2's clock.
					if (ControlTeam == 1)
					{
						_team1Stopwatch.Start();
					}
					else
					{
						_team2Stopwatch.Start();
					}
					OnControlTeamChanged.Raise(this, ControlTeam);
					break;
				default:
					return false;
			}

			return true;
		}

		void IPhotonEventsHandler.HandleUpdate()
		{
		}
	}
}
