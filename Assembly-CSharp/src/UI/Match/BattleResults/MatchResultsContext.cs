using System;
using System.Collections.Generic;
using System.Linq;
using Analytics;
using Analytics.Events;
using Contexts.MenuContext.Lobby;
using QuaneRel;
using QuaneRel.Client.Friends;
using static QuaneRel.Db.Model.Entities.User;
using QuaneRel.InGame;
using QuaneRel.Shared;
using UniRx;
using UnityClient;
using UnityClient.Heroes;
using UnityClient.Management;
using UnityClient.Messaging;
using UnityClient.UI;
using UnityEngine;
using EZData;
using Ninject;
using Random = UnityEngine.Random;

namespace UI.Match.BattleResults
{
	/// <summary>
	/// Drives the end-of-match screen: fills fixed friendly and opponent row slots from
	/// MatchResults, derives scores, caption, colours and score effects, and starts the animations.
	/// </summary>
	public class MatchResultsContext : Context, IInitializable, IVisibleProperty
	{
		private const string BLUE_COLOR = "80C6FFFF";
		private const string RED_COLOR = "FF8282FF";
		/// <summary>
		/// Each team gets exactly this many row slots; Show skips any further players of a team.
		/// </summary>
		private const int MAX_PLAYERS_IN_TEAM = 3;

		private const string _DEFAULT_USER_NAME_KEY = "DEFAULT_USER_NAME";
		private const string _LOCALISATION_SHEET = "localization";

		private readonly INetworkManager _networkManager;
		private readonly IApplicationStateConteroller _stateConteroller;
		private readonly AnalyticsManager _analytics;
		
		
		
		[Inject] public FacebookHandler FacebookHandler { get; set; }
		
		private Dictionary<int, PublishedInfo> _friends = 
			new Dictionary<int, PublishedInfo>();


		private ParticleSystem _WinnerScoreConstVFX;
		private ParticleSystem _WinnerScoreInitVFX;
		
		public MatchResultsContext(INetworkManager networkManager, IApplicationStateConteroller stateConteroller, AnalyticsManager analytics)
		{
			_networkManager = networkManager;
			_stateConteroller = stateConteroller;
			_analytics = analytics;
		}

		/// <summary>
		/// Rows are created once, up front, so Show only refills existing slots and never adds or
		/// removes bound items.
		/// </summary>
		public void Initialize()
		{
			for (int i = 0; i < MAX_PLAYERS_IN_TEAM; i++)
			{
				var playerData = new MatchResultTeamPlayersContext(_networkManager, _analytics);
				playerData.CommonPlayerStat = new CommonPlayerStatContext();
				playerData.ResultPlayerStat = new ResultPlayerStatContext();
				MatchResultFriendlyTeamPlayers.Add(playerData);
			}
			
			for (int i = 0; i < MAX_PLAYERS_IN_TEAM; i++)
			{
				var playerData = new MatchResultTeamPlayersContext(_networkManager, _analytics);
				playerData.CommonPlayerStat = new CommonPlayerStatContext();
				playerData.ResultPlayerStat = new ResultPlayerStatContext();
				MatchResultOpponentTeamPlayers.Add(playerData);
			}
		}

		/// <summary>
		/// Hides the screen first, which also turns off the camera blur, then loads the main menu.
		/// </summary>
		public void Next()
		{
			Visible = false;
			_stateConteroller.LoadMainMenu();
		}

		public void ShareOnFb()
		{
			// The share button stays visible only while sharing has not succeeded, so a failed
			// share can be retried.
			FacebookHandler.ShareScreen(res =>
			{
				ShareButtonVisible = !res;
			});
		}

		
		/// <summary>
		/// Show must run after Initialize, since the row slots it fills and the effects it tints
		/// must already exist.
		/// </summary>
		public void Show(MatchResults matchResults)
		{
			MainEntryPoint.Instance.LastMatchResults = matchResults;
			_analytics.MatchEvent.MatchComplete(matchResults);
			_analytics.MatchEvent.MapInof(matchResults);
			// The friend lookup is rebuilt on every Show so friendships made since the last match
			// are reflected; a duplicate user id in the friend list would make Add throw.
			_friends.Clear();
			foreach (FriendInfoValue info in _networkManager.Client.MasterService.FriendService.Friends)
			{
				_friends.Add(info.User.Id, info.User);
			}


			// Any stats entry whose Team differs from the local player's team counts as an
			// opponent.
			byte team = matchResults.MyStats.Team;
			int friendlyPlayerCount = 0;
			int opponentPlayerCount = 0;
			int friendlyTeamFlagsDelivered = 0;
			int opponentTeamFlagsDelivered = 0;
			for (var i = 0; i < matchResults.Stats.Length; i++)
			{
				var stat = matchResults.Stats[i];
				if (stat.Team  == team)
				{
					// Extra players beyond the slot count are dropped, and their delivered flags
					// are not added to the team total.
					if (friendlyPlayerCount >= MatchResultFriendlyTeamPlayers.Count) continue;
					MatchResultTeamPlayersContext pl = MatchResultFriendlyTeamPlayers.GetItem(friendlyPlayerCount);
					SetPlayerStat(stat, pl);
					friendlyPlayerCount++;
					friendlyTeamFlagsDelivered += stat.FlagsDelivered;
				}
				else
				{
					if (opponentPlayerCount >= MatchResultOpponentTeamPlayers.Count) continue;
					MatchResultTeamPlayersContext pl = MatchResultOpponentTeamPlayers.GetItem(opponentPlayerCount);
					SetPlayerStat(stat, pl);
					opponentPlayerCount++;
					opponentTeamFlagsDelivered += stat.FlagsDelivered;
				}
			}



			// Scores are set only for the listed game modes; any other mode keeps the previous
			// scores and the caption is computed from those.
			switch (matchResults.GameMode)
			{
				case GameMode.TeamFlagPve:
				case GameMode.TeamFlag:
					// Team 1 maps to Team1Score and every other team value to Team2Score; for
					// example team 2 with Team1Score 1 and Team2Score 3 gives friendly 3 and
					// opponent 1.
					FriendlyTeamScore = team != 1 ? matchResults.Team2Score : matchResults.Team1Score;
					OpponentTeamScore = team != 1 ? matchResults.Team1Score : matchResults.Team2Score;

					break;
				case GameMode.CastleDefense:
					FriendlyTeamScore = team != 1 ? matchResults.Team2Score : matchResults.Team1Score;
					OpponentTeamScore = team != 1 ? matchResults.Team1Score : matchResults.Team2Score;
					break;
			}

			// Positive means the local team won; SetWinnerScoreVFX uses the sign to pick the
			// winning side's colour and score.
			YourAdvantage = FriendlyTeamScore - OpponentTeamScore;
			
			if (FriendlyTeamScore > OpponentTeamScore)
			{
				Caption = "VICTORY";
				// Only a victory posts a global message; defeat and draw post nothing.
				MessageBus.Global.Post(this, new MatchResultVictoryMessage());
			}
			else if (FriendlyTeamScore < OpponentTeamScore)
			{
				Caption = "DEFEAT";
			}
			else
			{
				Caption = "DRAW";
			}

			// Sharing is offered only to users not marked as under age.
			ShareButtonVisible = !SettingsDataSerializer.Instance.SettingsData.UnderAge;
			// Team 1 is always shown in blue and the other team in red, whichever side is local.
			FriendlyTeamScoreColor = team != 1 ? ColorUtils.HexToColor(RED_COLOR) : ColorUtils.HexToColor(BLUE_COLOR);
			OpponentTeamScoreColor = team != 1 ? ColorUtils.HexToColor(BLUE_COLOR) : ColorUtils.HexToColor(RED_COLOR);
			
			// Must run after the score colours are set, because the effect tint is derived from
			// them.
			SetWinnerScoreVFX();
			
			Visible = true;
			// Trigger names follow the local outcome, not team colour: a local win always fires
			// "WinBlue", even for a team shown red.
			Animator.SetTrigger(FriendlyTeamScore > OpponentTeamScore ? "WinBlue" : (FriendlyTeamScore < OpponentTeamScore ? "WinRed" : "Draw"));
			PlayUserSlots();
			
			PlayWinnerScore = true;
			// The winner score effect flag is cleared after 3 seconds; the subscription is not
			// kept, so it fires even if the screen has been closed.
			Observable.Timer(TimeSpan.FromSeconds(3)).Subscribe(_ =>
			{
				PlayWinnerScore = false;
			});

			SimpleLogger.Logger.Log<MatchResultsContext>("Show -> YourAdvantage = " + YourAdvantage + ", FriendlyTeamScore = " + FriendlyTeamScore + ", OpponentTeamScore = " + OpponentTeamScore, false);
		}

		private void SetPlayerStat(StatsEntry stat, MatchResultTeamPlayersContext pl)
		{
			UnityEngine.Debug.LogFormat("SetPlayerStat: Statis is not null {0}", stat != null);
			// A player is local when the entry's user id equals the logged-in user's database id.
			pl.IsLocalPlayer = stat.UserId == _networkManager.Client.User.DbEntity.Id;
			// An empty or missing nickname falls back to a localised default name.
			pl.CommonPlayerStat.Nickname = !string.IsNullOrEmpty(stat.Nick) ? stat.Nick : Language.Get(_DEFAULT_USER_NAME_KEY, _LOCALISATION_SHEET);
			pl.CommonPlayerStat.Level = 1;
			pl.CommonPlayerStat.Kills = stat.Kills;
			pl.CommonPlayerStat.Deaths = stat.Deaths;

			// When no stored battle rating matches this user, FirstOrDefault yields the default
			// value, so only the entry's own delta counts.
			pl.ResultPlayerStat.RatingDelta = (int) MainEntryPoint.Instance.LastBattleRatings.FirstOrDefault(br => br.UserId == stat.UserId);
			pl.ResultPlayerStat.RatingDelta += stat.RatingDelta;
			pl.CommonPlayerStat.ClassIcon = stat.ClassId.ToString();
			pl.UserId = stat.UserId;
			// The local player is also marked as a friend, which keeps the add-friend option off
			// their own row.
			pl.IsFriendWithLocalPlayer = _friends.ContainsKey(stat.UserId) || pl.IsLocalPlayer;
		}

		/// <summary>
		/// Plays every slot in both teams, including slots no stats entry filled in this match.
		/// </summary>
		private void PlayUserSlots()
		{
			for (var i = 0; i < MatchResultFriendlyTeamPlayers.Count; i++)
			{
				var pl = MatchResultFriendlyTeamPlayers.GetItem(i);
				pl.Play();
			}
			
			for (var i = 0; i < MatchResultOpponentTeamPlayers.Count; i++)
			{
				var pl = MatchResultOpponentTeamPlayers.GetItem(i);
				pl.Play();
			}
		}

		/// <summary>
		/// Tints both winner score effects with the winning side's colour darkened to 70%; on a
		/// draw the opponent colour is used.
		/// </summary>
		private void SetWinnerScoreVFX()
		{
			var displayColor = YourAdvantage > 0 ? FriendlyTeamScoreColor : OpponentTeamScoreColor;
			var color = new Color(displayColor .r * 0.7f, displayColor.g * 0.7f, displayColor .b * 0.7f);                                 

			var colorOverLifetime = WinnerScoreInitVFX.textureSheetAnimation;
			// Row index is the winning score plus one; for example a 3 to 1 win selects row 4 of
			// the texture sheet.
			colorOverLifetime.rowIndex = (YourAdvantage > 0 ? FriendlyTeamScore : OpponentTeamScore) + 1;
			
			var rend = (ParticleSystemRenderer) WinnerScoreInitVFX.GetComponent<Renderer>();
			// sharedMaterial changes the material asset shared by every renderer using it, not a
			// per-instance copy.
			rend.sharedMaterial.SetColor("_TintColor", color);
			
			colorOverLifetime = WinnerScoreConstVFX.textureSheetAnimation;
			colorOverLifetime.rowIndex = (YourAdvantage > 0 ? FriendlyTeamScore : OpponentTeamScore) + 1;
			
			rend = (ParticleSystemRenderer) WinnerScoreConstVFX.GetComponent<Renderer>();
			rend.sharedMaterial.SetColor("_TintColor", color);
			
			// Scale is the screen aspect ratio relative to 1.78; for example 2560x1080 gives about
			// 2.37 / 1.78 ≈ 1.33, and 1920x1080 gives about 1.0.
			var scaleFactor = Screen.width / (float) Screen.height / 1.78f;
			
			WinnerScoreInitVFXProperty.GetValue().localScale = Vector3.one * scaleFactor;
			WinnerScoreConstVFXProperty.GetValue().localScale = Vector3.one * scaleFactor;
		}
		
		/// <summary>
		/// Builds random results for CastleDefense with six players, the first three on team 1 and
		/// the rest on team 2, each score between 0 and 3.
		/// </summary>
		public static MatchResults GetTestResults()
		{
			MatchResults matchResults = new MatchResults();
			matchResults.GameMode = GameMode.CastleDefense;
			matchResults.Team1Score = Random.Range(0, 4);
			matchResults.Team2Score = Random.Range(0, 4);
			matchResults.Stats = new StatsEntry[6];
			for (int i = 0; i < 6; i++)
			{
				matchResults.Stats[i] = new StatsEntry(10);
				matchResults.Stats[i].UserId = i + 1000;
				matchResults.Stats[i].Team = i >= MAX_PLAYERS_IN_TEAM ? (byte) 2 : (byte) 1;
				matchResults.Stats[i].Nick = "User " + (i + 1);
				matchResults.Stats[i].Deaths = i + 1;
				matchResults.Stats[i].ClassId = i == 3 ? 9 : i + 1;
			}

			return matchResults;
		}
		
		private readonly Property<Int32> _privateFriendlyTeamScoreProperty = new Property<Int32>();
		private readonly Property<Int32> _privateOpponentTeamScoreProperty = new Property<Int32>();
		private readonly Property<Color> _privateFriendlyTeamScoreColorProperty = new Property<Color>();
		private readonly Property<Color> _privateOpponentTeamScoreColorProperty = new Property<Color>();
		private readonly Collection<MatchResultTeamPlayersContext> _privateMatchResultFriendlyTeamPlayers = new Collection<MatchResultTeamPlayersContext>();
		private readonly Collection<MatchResultTeamPlayersContext> _privateMatchResultOpponentTeamPlayers = new Collection<MatchResultTeamPlayersContext>();
		private readonly Property<String> _privateCaptionProperty = new Property<String>();
		private readonly Property<Int32> _privateYourAdvantageProperty = new Property<Int32>();
		private readonly Property<Boolean> _privateVisibleProperty = new Property<Boolean>();
		private readonly Property<Boolean> _privateShareButtonVisible = new Property<Boolean>();
		private readonly Property<Animator> _privateAnimatorProperty = new Property<Animator>();
		private readonly Property<Boolean> _privatePlayWinnerScoreProperty = new Property<Boolean>();
		private readonly Property<Transform> _privateWinnerScoreConstVFXProperty = new Property<Transform>();
		private readonly Property<Transform> _privateWinnerScoreInitVFXProperty = new Property<Transform>();

		/// This Property holds the FriendlyTeamScore property value; when its value changes, the PropertyBoundContext's FriendlyTeamScore property will be changed.
		public Property<Int32> FriendlyTeamScoreProperty
		{
			get { return _privateFriendlyTeamScoreProperty; }
		}
		///<summary>Gets or sets the value of the FriendlyTeamScoreProperty Property.</summary>
		public Int32 FriendlyTeamScore
		{
			get { return FriendlyTeamScoreProperty.GetValue(); }
			set { FriendlyTeamScoreProperty.SetValue(value, raiseLocalValueChanged: false); }
		}


		/// This Property holds the OpponentTeamScore property value; when its value changes, the PropertyBoundContext's OpponentTeamScore property will be changed.
		public Property<Int32> OpponentTeamScoreProperty
		{
			get { return _privateOpponentTeamScoreProperty; }
		}
		///<summary>Gets or sets the value of the OpponentTeamScoreProperty Property.</summary>
		public Int32 OpponentTeamScore
		{
			get { return OpponentTeamScoreProperty.GetValue(); }
			set { OpponentTeamScoreProperty.SetValue(value, raiseLocalValueChanged: false); }
		}


		/// This Property holds the FriendlyTeamScoreColor property value; when its value changes, the PropertyBoundContext's FriendlyTeamScoreColor property will be changed.
		public Property<Color> FriendlyTeamScoreColorProperty
		{
			get { return _privateFriendlyTeamScoreColorProperty; }
		}
		///<summary>Gets or sets the value of the FriendlyTeamScoreColorProperty Property.</summary>
		public Color FriendlyTeamScoreColor
		{
			get { return FriendlyTeamScoreColorProperty.GetValue(); }
			set { FriendlyTeamScoreColorProperty.SetValue(value, raiseLocalValueChanged: false); }
		}


		/// This Property holds the OpponentTeamScoreColor property value; when its value changes, the PropertyBoundContext's OpponentTeamScoreColor property will be changed.
		public Property<Color> OpponentTeamScoreColorProperty
		{
			get { return _privateOpponentTeamScoreColorProperty; }
		}
		///<summary>Gets or sets the value of the OpponentTeamScoreColorProperty Property.</summary>
		public Color OpponentTeamScoreColor
		{
			get { return OpponentTeamScoreColorProperty.GetValue(); }
			set { OpponentTeamScoreColorProperty.SetValue(value, raiseLocalValueChanged: false); }
		}


		/// This Property holds the MatchResultFriendlyTeamPlayers property value; when its value changes, the PropertyBoundContext's MatchResultFriendlyTeamPlayers property will be changed.
		public Collection<MatchResultTeamPlayersContext> MatchResultFriendlyTeamPlayers
		{
			get { return _privateMatchResultFriendlyTeamPlayers; }
		}

		/// This Property holds the MatchResultOpponentTeamPlayers property value; when its value changes, the PropertyBoundContext's MatchResultOpponentTeamPlayers property will be changed.
		public Collection<MatchResultTeamPlayersContext> MatchResultOpponentTeamPlayers
		{
			get { return _privateMatchResultOpponentTeamPlayers; }
		}

		/// This Property holds the Caption property value; when its value changes, the PropertyBoundContext's Caption property will be changed.
		public Property<String> CaptionProperty
		{
			get { return _privateCaptionProperty; }
		}
		///<summary>Gets or sets the value of the CaptionProperty Property.</summary>
		public String Caption
		{
			get { return CaptionProperty.GetValue(); }
			set { CaptionProperty.SetValue(value, raiseLocalValueChanged: false); }
		}


		/// This Property holds the YourAdvantage property value; when its value changes, the PropertyBoundContext's YourAdvantage property will be changed.
		public Property<Int32> YourAdvantageProperty
		{
			get { return _privateYourAdvantageProperty; }
		}
		///<summary>Gets or sets the value of the YourAdvantageProperty Property.</summary>
		public Int32 YourAdvantage
		{
			get { return YourAdvantageProperty.GetValue(); }
			set { YourAdvantageProperty.SetValue(value, raiseLocalValueChanged: false); }
		}


		/// This Property holds the Visible property value; when its value changes, the PropertyBoundContext's Visible property will be changed.
		public Property<Boolean> VisibleProperty
		{
			get { return _privateVisibleProperty; }
		}
		///<summary>Gets or sets the value of the VisibleProperty Property.</summary>
		public Boolean Visible
		{
			get { return VisibleProperty.GetValue(); }
			set
			{
				VisibleProperty.SetValue(value, raiseLocalValueChanged: false);
				// Showing the screen also blurs the game camera, and hiding it removes the blur.
				RPGCamera.singleton.Blur = value;
			}
		}

		/// This Property holds the ShareButtonVisible property value; when its value changes, the PropertyBoundContext's ShareButtonVisible property will be changed.
		public Property<Boolean> ShareButtonVisibleProperty
		{
			get { return _privateShareButtonVisible; }
		}
		///<summary>Gets or sets the value of the ShareButtonVisibleProperty Property.</summary>
		public Boolean ShareButtonVisible
		{
			get { return ShareButtonVisibleProperty.GetValue(); }
			set { ShareButtonVisibleProperty.SetValue(value, raiseLocalValueChanged: false); }
		}


		/// This Property holds the Animator property value; when its value changes, the PropertyBoundContext's Animator property will be changed.
		public Property<Animator> AnimatorProperty
		{
			get { return _privateAnimatorProperty; }
		}
		///<summary>Gets or sets the value of the AnimatorProperty Property.</summary>
		public Animator Animator
		{
			get { return AnimatorProperty.GetValue(); }
			set { AnimatorProperty.SetValue(value, raiseLocalValueChanged: false); }
		}


		/// This Property holds the PlayWinnerScore property value; when its value changes, the PropertyBoundContext's PlayWinnerScore property will be changed.
		public Property<Boolean> PlayWinnerScoreProperty
		{
			get { return _privatePlayWinnerScoreProperty; }
		}
		///<summary>Gets or sets the value of the PlayWinnerScoreProperty Property.</summary>
		public Boolean PlayWinnerScore
		{
			get { return PlayWinnerScoreProperty.GetValue(); }
			set { PlayWinnerScoreProperty.SetValue(value, raiseLocalValueChanged: false); }
		}


		/// This Property holds the WinnerScoreConstVFX property value; when its value changes, the PropertyBoundContext's WinnerScoreConstVFX property will be changed.
		public Property<Transform> WinnerScoreConstVFXProperty
		{
			get { return _privateWinnerScoreConstVFXProperty; }
		}

		private ParticleSystem WinnerScoreConstVFX 
		{
			get
			{
				// The particle system is looked up once from the bound transform and cached; while
				// no transform is bound this returns null.
				if (_WinnerScoreConstVFX == null)
				{
					if (WinnerScoreConstVFXProperty.GetValue() != null)
					{
						_WinnerScoreConstVFX = WinnerScoreConstVFXProperty.GetValue().GetComponent<ParticleSystem>();
					}
				}

				return _WinnerScoreConstVFX;
			}
		}


		/// This Property holds the WinnerScoreInitVFX property value; when its value changes, the PropertyBoundContext's WinnerScoreInitVFX property will be changed.
		public Property<Transform> WinnerScoreInitVFXProperty
		{
			get { return _privateWinnerScoreInitVFXProperty; }
		}
		private ParticleSystem WinnerScoreInitVFX
		{
			get
			{
				// Same lazy lookup and caching as WinnerScoreConstVFX.
				if (_WinnerScoreInitVFX == null)
				{
					if (WinnerScoreInitVFXProperty.GetValue() != null)
					{
						_WinnerScoreInitVFX = WinnerScoreInitVFXProperty.GetValue().GetComponent<ParticleSystem>();
					}
				}

				return _WinnerScoreInitVFX;
			}
		}
	}
}
