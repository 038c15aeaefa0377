/*
 * Turns server flag events from a capture-the-flag game into HUD changes: team score increments,
 * queued popups, and a bool stream on FlagCaptured. Configure wires everything for the local hero.
 * It subscribes to game start, which starts the match timer. It sets up the flag manager, popup
 * colors and flag tracker, and subscribes to the current game's flag events. Each event is then
 * routed to the matching per-type method, which compares the event's team with the local hero's
 * team. Destroy undoes the subscriptions and tears down the timer, flags and tracker. Configure
 * needs a current game to exist when it is called.
 */
using UnityEngine;
using UnityClient;
using ExitGames.Client.Photon.LoadBalancing;
using EZData;
using UI.Match.Hud;
using QuaneRel.Client;
using System;
using UnityClient.Heroes.Models;
using UniRx;
using Match.TextCallbacks;

namespace UI.Match.Hud.Handlers
{
	public class CaptureTheFlagHandler : Context
	{
		public readonly ISubject<string> InfoMessage = new UniRx.Subject<string> ();
		/// <summary>
		/// Pushes true when the local team delivers the enemy flag and false when the opponents
		/// deliver the local flag.
		/// </summary>
		public ISubject<bool> FlagCaptured = new UniRx.Subject<bool>();
		readonly INetworkManager _networkManager;
		readonly UnityClient.GameMatch.FlagSystem.FlagManager _flagManager;
		readonly MatchTimerContext _matchTimer;
		readonly CallbackTransformContainer _callbackTransformContainer;
		readonly CTFPopupContext _ctfPopup;
		readonly UI.Match.Hud.Trackers.ICTFFlagTracker _flagTracker;

		/// <summary>
		/// Score properties supplied by Configure; they are null until then, so flag events must
		/// not arrive earlier.
		/// </summary>
		EZData.Property<int> _friendlyTeamScoreProperty;
		EZData.Property<int> _opponentTeamScoreProperty;

		UnityClient.Heroes.Models.Hero _localHero;

		public CaptureTheFlagHandler(
		  INetworkManager networkManager,
			UnityClient.GameMatch.FlagSystem.FlagManager flagManager,
			MatchTimerContext matchTimer,
			CTFPopupContext ctfPopup,
			UI.Match.Hud.Trackers.ICTFFlagTracker flagTracker,
		    CallbackTransformContainer callbackTransformContainer)
		{
			_networkManager = networkManager;
			_flagManager = flagManager;

			_matchTimer = matchTimer;

			_ctfPopup = ctfPopup;
			_flagTracker = flagTracker;
			_callbackTransformContainer = callbackTransformContainer;
		}

		/// <summary>
		/// Runs when the game service reports the start; the timer it starts is cleared in Destroy.
		/// </summary>
		void OnGameStarted()
		{
			Debug.Log("OnGameStarted BY CAPTURETHEFLAGHANDLER");
			_matchTimer.StartMatchTimerUsingNetworkManager();
		}

		/// <summary>
		/// Calling this twice adds each event handler twice, so every flag event would then be
		/// handled twice.
		/// </summary>
		public void Configure(Hero localHero, EZData.Property<int> friendlyTeamScoreProperty, EZData.Property<int> opponentTeamScoreProperty)
		{
			_networkManager.Client.GameService.OnGameStarted += OnGameStarted;

			_localHero = localHero;
			_friendlyTeamScoreProperty = friendlyTeamScoreProperty;
			_opponentTeamScoreProperty = opponentTeamScoreProperty;
			//set flag team
			_flagManager.Configure ();
			//set team for color local hud

			_ctfPopup.SetLocalTeamId (localHero.TeamId);

			//флаг перехват камерой
			_flagTracker.Configure(localHero.TeamId,null,null);

			//ping OnFlagEvent Callback
			_networkManager.Client.GameService.CurrentGame.OnFlagEvent += room_OnFlagEvent;

			SimpleLogger.Logger.Log ();

		}

		/// <summary>
		/// Returns an empty string when the room has no player with this id.
		/// </summary>
		public string PlayerNameById(int playerId)
		{
			Player sender = _networkManager.Client.GameService.CurrentGame.GetPlayer(playerId);
			if (sender == null)
				return string.Empty;

			// Assumes every room player is a QuaneRelRoomActor.
			var delegateSender = sender as QuaneRelRoomActor;
			return delegateSender.Name;
		}

		/// <summary>
		/// Unlike PlayerNameById, an unknown id throws ArgumentNullException instead of returning a
		/// value.
		/// </summary>
		public bool IsPlayerFriendly(int playerId)
		{
			Player sender = _networkManager.Client.GameService.CurrentGame.GetPlayer (playerId);

			if (sender == null)
					throw new ArgumentNullException("player","NULL");

            var delegateSender = sender as QuaneRelRoomActor;

            return delegateSender.TeamId == _localHero.TeamId;
		}
			
		void room_OnFlagEvent(QuaneRel.Events.Game.FlagEvent e)
		{
			// Events of any other type reach no case and change nothing.
			switch (e.TypeCasted) {
			case QuaneRel.Events.Game.FlagEvent.FlagEventType.Delivered: //flag is captured (ptr to opponents flag)
				DeliverFlag (e);
				break;
			case QuaneRel.Events.Game.FlagEvent.FlagEventType.Dropped: //drop (ptr to your own flag)
				break;
			case QuaneRel.Events.Game.FlagEvent.FlagEventType.PickedUp: //flag is taken (ptr to opponents flag)
				FlagPickedUp (e);
				break;
			case QuaneRel.Events.Game.FlagEvent.FlagEventType.Returned: //return (ptr to your own flag)
				FlagReturned (e);
				break;
			}

			SimpleLogger.Logger.Log ();
		}
        
        /// <summary>
        /// e.Team is the owner of the delivered flag. Example: local team 1 and e.Team 2 means the
        /// local team scored, so the friendly score goes up by one, EnemyFlagCaptured is queued and
        /// FlagCaptured emits true.
        /// </summary>
        private void DeliverFlag(QuaneRel.Events.Game.FlagEvent e)
        {
			if (e.Team != _localHero.TeamId)
            {
                _friendlyTeamScoreProperty.SetValue(_friendlyTeamScoreProperty.GetValue() + 1, false);				
				_ctfPopup.Enqueue (CTFEvent.EnemyFlagCaptured);
                FlagCaptured.OnNext(true);
			}
			else
			{
                _opponentTeamScoreProperty.SetValue(_opponentTeamScoreProperty.GetValue() + 1, false);				
				_ctfPopup.Enqueue (CTFEvent.YourFlagCaptured);
                FlagCaptured.OnNext(false);
			}
        }

		private void FlagDropped(QuaneRel.Events.Game.FlagEvent e)
		{
			if (e.Team == _localHero.TeamId)
			{
				_ctfPopup.Enqueue (CTFEvent.YourFlagDropped);
			}
			else
			{
				_ctfPopup.Enqueue (CTFEvent.EnemyFlagDropped);
			}
		}

        /// <summary>
        /// A flag owned by the local team being picked up means the opponents took it.
        /// </summary>
        private void FlagPickedUp(QuaneRel.Events.Game.FlagEvent e)
        {
			if (e.Team == _localHero.TeamId)
			{
				_ctfPopup.Enqueue (CTFEvent.YourFlagTaken);
			}
			else
			{
				_ctfPopup.Enqueue (CTFEvent.EnemyFlagTaken);
			}

       }

		/// <summary>
		/// The same owner test decides which of the two return popups is queued.
		/// </summary>
		private void FlagReturned(QuaneRel.Events.Game.FlagEvent e)
		{
			if (e.Team == _localHero.TeamId)
			{
				_ctfPopup.Enqueue (CTFEvent.YourFlagReturned);
			}
			else
			{
				_ctfPopup.Enqueue (CTFEvent.EnemyFlagReturned);
			}
		}
		private void ShowInfo(string info)
		{
		}




		/// <summary>
		/// Detaches the GameStarted handler; the flag event is unsubscribed only if the game still exists.
		/// </summary>
		public void Destroy()
		{
			_networkManager.Client.GameService.OnGameStarted -= OnGameStarted;
			// Clears the match timer started in OnGameStarted.
			_matchTimer.Clear();


			//destroy flags
			_flagManager.Destroy();

			//destroy track
			Trackers.CTFFlagTracker.Instance.Dispose ();

			if (_networkManager.Client.GameService.CurrentGame != null)
			{
				_networkManager.Client.GameService.CurrentGame.OnFlagEvent -= room_OnFlagEvent;
			}
		}
	}
}
