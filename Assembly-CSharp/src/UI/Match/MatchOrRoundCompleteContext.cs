/*
 * Feeds the data-bound end-of-round and end-of-match panel: caption, game-mode label, team colours
 * and an optional countdown. Configure subscribes to game start, where the mode label is chosen
 * from the current game type. ShowWhenPTKRoundFinished picks the palette from the local player's
 * team, builds the caption from the winning team and kingTeam, and starts the between-rounds
 * countdown unless it was the last round. ShowWhenMatchFinished only shows the panel without a
 * timer, and Clear stops any countdown and hides the panel.
 */
using System;
using EZData;
using QuaneRel.Client;
using QuaneRel.InGame;
using UniRx;
using UnityClient;
using UnityEngine;
using UnityClient.Heroes;
using Random = UnityEngine.Random;

namespace UI.Match
{
    public class MatchOrRoundCompleteContext : Context
    {
        /// <summary>
        /// Hex colour strings; caption, back-title and back colours are bound as strings, while
        /// score colours are converted with ColorUtils.HexToColor.
        /// </summary>
        private const string caption_blue_color = "93A4D1FF";
        private const string caption_red_color = "F87277FF";
        private const string back_title_blue_color = "002DC1";
        private const string back_title_red_color = "B32D24";
        private const string score_blue_color = "80C6FFFF";
        private const string score_red_color = "FF8282FF";
        private const string back_blue_color = "06062D7F";
        private const string back_red_color = "2D09097F";
        
        /// <summary>
        /// Source of the game service, the local player and the static timing data.
        /// </summary>
        private readonly INetworkManager _networkManager;

        /// <summary>
        /// Countdown subscription; StartTimer replaces it, and Clear or reaching zero disposes it.
        /// </summary>
        private IDisposable _matchTimerDisposable = Disposable.Empty;
        
        public MatchOrRoundCompleteContext(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        public void Configure()
        {
            _networkManager.Client.GameService.OnGameStarted += OnGameStarted;
        }

        private void OnGameStarted()
        {
            GameMode gameMode = _networkManager.Client.GameService.CurrentGame.GameType;
            // Only the two team-flag modes get the flag label; every other game type gets the king
            // label.
            Gamemode = gameMode == GameMode.TeamFlag ||
                       gameMode == GameMode.TeamFlagPve ? "Capture the flag" : "Protect the king";
        }

        public void ShowWhenPTKRoundFinished(byte winnerTeam, int kingTeam, bool lastRound)
        {
            // Team id 1 selects the blue set; any other id selects red.
            byte myTeam = ((QuaneRelRoomActor) _networkManager.Client.GameService.CurrentGame.LocalPlayer).TeamId;
            CaptionColor = myTeam == 1 ? caption_blue_color : caption_red_color;
            BackVFXColor = myTeam == 1 ? back_title_blue_color : back_title_red_color;
            BackColor = myTeam == 1 ? back_blue_color : back_red_color;
            // Score1 takes the local team's colour and Score2 the other team's.
            Score1Color = myTeam == 1 ? ColorUtils.HexToColor(score_blue_color) : ColorUtils.HexToColor(score_red_color);
            Score2Color = myTeam == 1 ? ColorUtils.HexToColor(score_red_color) : ColorUtils.HexToColor(score_blue_color);

            bool imWinner = myTeam == winnerTeam;

            bool iAmKingManager = myTeam == kingTeam;

            // A winnerTeam of 0 means no winner and shows the restart caption; otherwise winning
            // and being kingTeam together pick one of four captions, e.g. winning as kingTeam
            // gives the escape message, losing as kingTeam the killed one.
            if (winnerTeam != 0)
            {
                Caption = imWinner
                              ? (iAmKingManager ? "YOUR KING ESCAPED!" : "THE ENEMY KING WAS KILLED")
                              : (iAmKingManager ? "YOUR KING WAS KILLED" : "THE ENEMY KING ESCAPED!");
            }
            else
            {
                Caption = "ROUND RESTARTING...";
            }

            if (!lastRound)
            {
                // The pause value is treated as milliseconds by StartTimer.
                StartTimer(_networkManager.Client.StaticData.ProtectTheKingEndPauseBetweenRounds);
            }

            // The countdown is shown only when more rounds follow.
            TimerVisible = !lastRound;
            Visible = true;
        }

        public void ShowWhenMatchFinished()
        {
            // Caption and colours are left as they were last set.
            TimerVisible = false;
            Visible = true;
        }

        public void Clear()
        {
            // Stops the countdown so it no longer updates Timer while hidden.
            _matchTimerDisposable.Dispose();
            Visible = false;
        }

        public void StartTimer(int timer)
        {
            // Milliseconds are rounded to whole seconds: 5400 becomes 5 and 5600 becomes 6.
            int timerSec = Mathf.RoundToInt(timer * 0.001f);
            Timer = timerSec.ToString();
            // Ticks once a second, decrementing and showing each value; it disposes itself when
            // the count reaches exactly zero, and Clear disposes it at any point.
            _matchTimerDisposable = Observable.Interval(TimeSpan.FromMilliseconds(1000d)).Subscribe(t =>
            {
                timerSec--;
                Timer = timerSec.ToString();

                if (timerSec == 0)
                {
                    _matchTimerDisposable.Dispose();
                }
            });
        }

        /// <summary>
        /// Every bound value below is stored in an EZData Property that the view observes; the
        /// plain property forwards to its GetValue and SetValue.
        /// </summary>
        private readonly Property<string> _privateCaptionProperty = new Property<string>();
        public Property<string> CaptionProperty
        {
            get { return _privateCaptionProperty; }
        }
        
        public string Caption
        {
            get { return CaptionProperty.GetValue(); }
            set { CaptionProperty.SetValue(value); }
        }
        
        private readonly Property<string> _privateGamemodeProperty = new Property<string>();
        public Property<string> GamemodeProperty
        {
            get { return _privateGamemodeProperty; }
        }
        
        public string Gamemode
        {
            get { return GamemodeProperty.GetValue(); }
            set { GamemodeProperty.SetValue(value); }
        }
        
        private readonly Property<string> _privateCaptionColorProperty = new Property<string>();
        public Property<string> CaptionColorProperty
        {
            get { return _privateCaptionColorProperty; }
        }
        
        public string CaptionColor
        {
            get { return CaptionColorProperty.GetValue(); }
            set { CaptionColorProperty.SetValue(value); }
        }
        
        private readonly Property<string> _privateBackColorProperty = new Property<string>();
        public Property<string> BackColorProperty
        {
            get { return _privateBackColorProperty; }
        }
        
        public string BackColor
        {
            get { return BackColorProperty.GetValue(); }
            set { BackColorProperty.SetValue(value); }
        }
        
        private readonly Property<string> _privateBackVFXColorProperty = new Property<string>();
        public Property<string> BackVFXColorProperty
        {
            get { return _privateBackVFXColorProperty; }
        }
        
        public string BackVFXColor
        {
            get { return BackVFXColorProperty.GetValue(); }
            set { BackVFXColorProperty.SetValue(value); }
        }
        
        private readonly Property<Color> _privateScore1ColorProperty = new Property<Color>();
        public Property<Color> Score1ColorProperty
        {
            get { return _privateScore1ColorProperty; }
        }
        
        public Color Score1Color
        {
            get { return Score1ColorProperty.GetValue(); }
            set { Score1ColorProperty.SetValue(value); }
        }
        
        private readonly Property<Color> _privateScore2ColorProperty = new Property<Color>();
        public Property<Color> Score2ColorProperty
        {
            get { return _privateScore2ColorProperty; }
        }
        
        public Color Score2Color
        {
            get { return Score2ColorProperty.GetValue(); }
            set { Score2ColorProperty.SetValue(value); }
        }
        
        private readonly Property<string> _privateTimerProperty = new Property<string>();
        public Property<string> TimerProperty
        {
            get { return _privateTimerProperty; }
        }
        
        /// <summary>
        /// Remaining whole seconds as text.
        /// </summary>
        public string Timer
        {
            get { return TimerProperty.GetValue(); }
            set { TimerProperty.SetValue(value); }
        }
        
        private readonly Property<bool> _privateTimerVisibleProperty = new Property<bool>();
        public Property<bool> TimerVisibleProperty
        {
            get { return _privateTimerVisibleProperty; }
        }
        
        public bool TimerVisible
        {
            get { return TimerVisibleProperty.GetValue(); }
            set { TimerVisibleProperty.SetValue(value); }
        }
        
        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
        public Property<bool> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }
        
        /// <summary>
        /// Set by both Show methods and cleared by Clear.
        /// </summary>
        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }
    }//end MatchOrRoundCompleteContext
}
