/*
 * Drives the HUD for the control-area mode. Configure shows a colored team tip and hides it later
 * through the injected Fiber. It places and sizes the area marker from the current map's static
 * data and subscribes to the control-area service and to two team timers. When the controlling
 * team changes, the matching timer runs from the server's remaining seconds and the other stops.
 * The timers' string updates and Update both write TimeForTeam1 and TimeForTeam2, so whichever
 * runs last wins. Dispose removes the subscriptions. ControlAreaTimer formats a timer's remaining
 * seconds as text.
 */
using System;
using System.Linq;
using System.Text;
using ExitGames.Client.Photon.LoadBalancing;
using QuaneRel.Client;
using QuaneRel.GameServer;
using Ninject;
using SlimMathExtensions;
using UnityClient;
using UnityClient.Common;
using UnityClient.Heroes.Models;
using UnityEngine;
using Uniject;
using EZData;

namespace UI.Match.Hud.Handlers
{
	public class ControlAreaHandler : Context, IUpdatable, IDisposable
	{
		/// <summary>
		/// Unity rich-text colors wrapped around the team name by GetStringByTextAndColor.
		/// </summary>
		const string BLUE_COLOR = "#0076FF";
		const string RED_COLOR = "#FF1A00";

		/// <summary>
		/// One buffer reused by every GetStringByTextAndColor call.
		/// </summary>
		readonly StringBuilder _colorTextBuilder = new StringBuilder();

		readonly INetworkManager _networkManager;
		readonly ITimer _firstTeamTimer;
		readonly ITimer _secondTeamTimer;
		readonly Ninject.IKernel _kernel;

		Hero _localHero;

		readonly Property<string> _privateTimeForTeam1Property = new Property<string>();
		readonly Property<string> _privateTimeForTeam2Property = new Property<string>();
		readonly Property<bool> _privateVisibleProperty = new Property<bool>();
		readonly Property<bool> _privateTipVisibleProperty = new Property<bool>();
		readonly Property<string> _privateTeamStrProperty = new Property<string>();

		/// <summary>
		/// Subscribes to game start here rather than in Configure; Dispose removes it.
		/// </summary>
		public ControlAreaHandler(
			INetworkManager networkManager,
			ITimer firstTeamTimer,
			ITimer secondTeamTimer,
			Ninject.IKernel kernel)
		{
			_networkManager = networkManager;
			_firstTeamTimer = firstTeamTimer;
			_secondTeamTimer = secondTeamTimer;
			_kernel = kernel;

			_networkManager.Client.GameService.OnGameStarted += OnGameStarted;
		}

		/// <summary>
		/// Set by property injection after construction, so Configure fails if it runs before
		/// injection.
		/// </summary>
		[Inject]
		public ControlAreaFiber Fiber { get; set; }

		void OnGameStarted()
		{
		}

		public void Configure(Hero localHero)
		{
			_localHero = localHero;
			SimpleLogger.Logger.Log ();

			TipVisible = true;
			// Example: TeamId 1 gives "<color=#0076FF>BLUE</color>"; any other id gives the red
			// version.
			TeamStr = (_localHero.TeamId != 1) ? GetStringByTextAndColor ("RED", RED_COLOR) : GetStringByTextAndColor ("BLUE", BLUE_COLOR);

			// Hides the tip with a callback on Fiber after a delay of 5 * 1000 in the fiber's
			// units.
			Fiber.Schedule (() => {
				TipVisible = false;
			}, 5 * 1000);

			_networkManager.Client.GameService.CurrentGame.ControlAreaService.OnSynchronized += OnSynchronized;
			_networkManager.Client.GameService.CurrentGame.ControlAreaService.OnControlTeamChanged += OnControlTeamChanged;

			// The map is matched by name against the current map. If no map matches, only an error
			// is logged and the marker keeps its default position and scale.
			var controlAreaCenter = _kernel.Get<ControlAreaCenter> ();
			var mapInfo = _networkManager.Client.StaticData.MapInfos.ToList ().Find (m => {
				return m.Name.Equals (MapManager.Instance.Current.Name);
			});
			if (mapInfo != null) {
				controlAreaCenter.SetPosition (mapInfo.ControlAreaCenter.Transform.Position.ToUnityVector3 ());
				// The marker gets one more than the server range; range 10 scales the children to
				// 11.
				controlAreaCenter.SetRange (mapInfo.ControlAreaCenter.Range + 1);
			} else {
				Debug.LogError ("mapInfo = NULL");
			}





			// Both timers report strings until OnControlTeamChanged turns one or both off.
			_firstTeamTimer.EnableStringReloading = true;
			_secondTeamTimer.EnableStringReloading = true;
			_firstTeamTimer.OnStringUpdated += firstTeamTimer_OnStringUpdated;
			_secondTeamTimer.OnStringUpdated += secondTeamTimer_OnStringUpdated;

			// Placeholder text until a timer or Update writes a real value.
			TimeForTeam1 = "60 sec";
			TimeForTeam2 = "60 sec";
		}

		/// <summary>
		/// The byte argument is ignored and the team is read from sender. Team 1 or 2 runs its own
		/// timer and stops the other, 0 stops both, and any other value leaves both timers as they
		/// are.
		/// </summary>
		void OnControlTeamChanged(GameRoomControlAreaService sender, byte args)
		{
			byte controlTeam = sender.ControlTeam;

			if (controlTeam == 1) {
				int countSeconds = _networkManager.Client.GameService.CurrentGame.ControlAreaService.SecondsForTeam1;

				SimpleLogger.Logger.Log ("controlTeam = " + controlTeam + ", secondsForTeam1 = " + countSeconds);
				//first team do the work
				_firstTeamTimer.EnableStringReloading = true;
				_firstTeamTimer.Run (TimeSpan.FromSeconds ((double)countSeconds));

				//second team inactive
				_secondTeamTimer.EnableStringReloading = false;
				_secondTeamTimer.Stop ();

			} else if (controlTeam == 2) {
				int countSeconds = _networkManager.Client.GameService.CurrentGame.ControlAreaService.SecondsForTeam2;

				SimpleLogger.Logger.Log ("controlTeam = " + controlTeam + ", secondsForTeam2 = " + countSeconds);
				//second team do the work
				_secondTeamTimer.EnableStringReloading = true;
				_secondTeamTimer.Run (TimeSpan.FromSeconds ((double)countSeconds));

				//first team inactive
				_firstTeamTimer.EnableStringReloading = false;
				_firstTeamTimer.Stop ();
			} else if (controlTeam == 0) {
				SimpleLogger.Logger.Log ("No control team");
				_firstTeamTimer.EnableStringReloading = false;
				_secondTeamTimer.EnableStringReloading = false;

				_firstTeamTimer.Stop ();
				_secondTeamTimer.Stop ();
			}
		}

		void firstTeamTimer_OnStringUpdated (string str)
		{
			TimeForTeam1 = str;
		}

		void secondTeamTimer_OnStringUpdated (string str)
		{
			TimeForTeam2 = str;
		}

		void OnSynchronized(GameRoomControlAreaService sender, EventArgs args)
		{ 
			
		}

		/// <summary>
		/// Each call overwrites both strings with the server's raw second counts, for example 42
		/// gives "42 sec", replacing any timer-formatted text.
		/// </summary>
		public void Update()
		{		

			TimeForTeam1 = _networkManager.Client.GameService.CurrentGame.ControlAreaService.SecondsForTeam1 + " sec";
			TimeForTeam2 = _networkManager.Client.GameService.CurrentGame.ControlAreaService.SecondsForTeam2 + " sec";
		
		}

		/// <summary>
		/// Setting Length to 0 empties the reused builder before each string is built.
		/// </summary>
		string GetStringByTextAndColor(string text, string colorHext)
		{
			_colorTextBuilder.Length = 0;

			_colorTextBuilder.Append ("<color=").Append (colorHext).Append (">")
				.Append (text)
				.Append ("</color>");

			return _colorTextBuilder.ToString ();
		}

		public Property<string> TimeForTeam1Property { get { return _privateTimeForTeam1Property; } }
		public string TimeForTeam1
		{
			get { return TimeForTeam1Property.GetValue(); }
			set { TimeForTeam1Property.SetValue (value); }
		}

		public Property<string> TimeForTeam2Property { get { return _privateTimeForTeam2Property; } }
		public string TimeForTeam2
		{
			get { return TimeForTeam2Property.GetValue(); }
			set { TimeForTeam2Property.SetValue (value); }
		}

		public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }
		public bool Visible
		{
			get { return VisibleProperty.GetValue(); }
			set { VisibleProperty.SetValue (value); }
		}

		public Property<bool> TipVisibleProperty { get { return _privateTipVisibleProperty; } }
		public bool TipVisible
		{
			get { return TipVisibleProperty.GetValue(); }
			set { TipVisibleProperty.SetValue (value); }
		}


		public Property<string> TeamStrProperty { get { return _privateTeamStrProperty; } }
		public string TeamStr
		{
			get { return TeamStrProperty.GetValue(); }
			set { TeamStrProperty.SetValue (value); }
		}

		/// <summary>
		/// The control-area handlers are removed only while a current game still exists to hold
		/// them.
		/// </summary>
		public void Dispose()
		{
			_firstTeamTimer.OnStringUpdated -= firstTeamTimer_OnStringUpdated;
			_secondTeamTimer.OnStringUpdated -= secondTeamTimer_OnStringUpdated;
			if (_networkManager.Client.GameService.CurrentGame != null)
			{
				_networkManager.Client.GameService.CurrentGame.ControlAreaService.OnSynchronized -= OnSynchronized;
				_networkManager.Client.GameService.CurrentGame.ControlAreaService.OnControlTeamChanged -= OnControlTeamChanged;
			}
			_networkManager.Client.GameService.OnGameStarted -= OnGameStarted;
		}
	}

	/// <summary>
	/// Formats only the Seconds part of the TimeSpan, padded to two digits. Example: 7.9 gives "07
	/// sec", and 75.4 has Seconds 15, so it gives "15 sec" with the minute dropped.
	/// </summary>
	public class ControlAreaTimer : QuaneRel.Context.Common.TimerContext
	{
		TimeSpan _span;
		readonly StringBuilder _builder = new StringBuilder();

		protected override void ReloadStringValue(float remainSeconds)
		{
			_span = TimeSpan.FromSeconds ((double)remainSeconds);
			_builder.Length = 0;
			if (_span.Seconds < 10) {
				_builder.Append ("0");
			}
			_builder.Append (_span.Seconds).Append (" sec");
			AsString = _builder.ToString ();
		}
	}
}
