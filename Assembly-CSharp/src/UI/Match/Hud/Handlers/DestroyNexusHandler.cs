/*
 * Drives the destroy-nexus HUD panel through bindable Property fields for the tip text, countdown
 * text, team scores and winner banner. Configure must run before any round starts. It hooks the
 * current game's round start and end events, the timer's string updates, and the destroy and
 * respawn events of the nexus heroes it finds among the remote mediators. A round start shows a
 * colored tip for 5000 ms and runs the timer for the static round timeout. A round end stops the
 * timer and publishes the scores and the winner, and Dispose removes the handlers Configure added.
 */
namespace UI.Match.Hud.Handlers
{
    using UnityClient;
    using UnityClient.Common;
    using UnityClient.GameMatch;
    using UnityClient.Heroes;
    using UnityClient.Heroes.Models;
    using System;
    using QuaneRel.Context.Common;

    using QuaneRel.Client;
    using QuaneRel.Events.Game;
    using EZData;
    using Ninject;
    using System.Text;

    public class DestroyNexusHandler : Context, IDisposable
    {
        #region Constants

        /// <summary>
        /// GetStringByTextAndColor wraps these hex colors around the team name; red marks team 2,
        /// and blue marks any other team.
        /// </summary>
        private const string BLUE_COLOR = "#0076FF";
        private const string RED_COLOR = "#FF1A00";

        #endregion

        #region Fields
        private readonly INetworkManager _networkManager;
        private readonly MatchManager _matchManager;
        /// <summary>
        /// Its text is copied into TimerValue. Configure turns on its string output, the
        /// round-start handler runs it, and the round-end handler stops it.
        /// </summary>
        private readonly ITimer _destroyNexusTimer;

        private HudContext _hud;
        /// <summary>
        /// Nexus of team 1. It stays null if Configure finds none, and Dispose checks for that
        /// before unhooking.
        /// </summary>
        private Hero _nexus1;
        /// <summary>
        /// Nexus of any team whose id is not 1, as chosen by Configure.
        /// </summary>
        private Hero _nexus2;

        private Hero _localHero;
        private readonly Property<bool> _privateYouWinProperty = new Property<bool>();

        private readonly Property<bool> _privateWinnerTeamVisibleProperty = new Property<bool>();

        private readonly Property<string> _privateTimerValueProperty = new Property<string>();

        private readonly Property<bool> _privateTimerVisibleProperty = new Property<bool>();

        private readonly Property<int> _privateFirstTeamScoreProperty = new Property<int>();

        private readonly Property<int> _privateSecondTeamScoreProperty = new Property<int>();

        private readonly Property<bool> _privateTipVisibleProperty = new Property<bool>();

        private readonly Property<string> _privateDescriptionProperty = new Property<string>();

        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
        /// <summary>
        /// GetStringByTextAndColor reuses this builder on every call. ToString copies the text out,
        /// so clearing the builder later does not change strings already returned.
        /// </summary>
        private readonly StringBuilder _colorTextBuilder = new StringBuilder();

        #endregion

        #region Constructors
        /// <summary>
        /// Only stores the dependencies; nothing is subscribed until Configure is called.
        /// </summary>
        public DestroyNexusHandler(INetworkManager networkManager, MatchManager matchManager, ITimer destroyNexusTimer)
        {
            this._networkManager = networkManager;
            this._matchManager = matchManager;
            this._destroyNexusTimer = destroyNexusTimer;
        }
        #endregion

        #region Init
        /// <summary>
        /// Ninject sets this by property injection after construction. The round-start and
        /// nexus-destroyed handlers schedule work on it, so it must be assigned before those events
        /// fire.
        /// </summary>
        [Inject]
        public DestroyNexusFiber Fiber { private get; set; }

        /// <summary>
        /// Call this once per instance: each call adds another handler to every event below, and
        /// Dispose removes only one of them. CurrentGame must be non-null at this point.
        /// </summary>
        public void Configure(HudContext hud, Hero localHero)
        {
            _localHero = localHero;
            this._hud = hud;
            SimpleLogger.Logger.Log("Nexus respawn time = " + _networkManager.Client.StaticData.CastleDefenseNexusRespawnTime);
            // Makes the timer raise OnStringUpdated with formatted text, which OnTimerUpdated then
            // copies into TimerValue.
            _destroyNexusTimer.EnableStringReloading = true;
            _destroyNexusTimer.OnStringUpdated += OnTimerUpdated;
            _networkManager.Client.GameService.CurrentGame.OnCastleDefenseRoundStarted += OnDestroyNexusRoundStarted;
            _networkManager.Client.GameService.CurrentGame.OnCastleDefenseRoundEnded += OnDestroyNexusRoundEnded;
            // Each remote hero's class is looked up by CharacterClassId, and only classes named
            // NexusStructure are kept. A team id of 1 selects _nexus1, and any other id selects
            // _nexus2.
            foreach (var mediator in _matchManager.RemoteMediators.Values)
            {
                if (_networkManager.Client.StaticData.Classes[mediator.Hero.CharacterClassId].Name != "NexusStructure")
                    continue;
                if (mediator.Hero.TeamId == 1)
                {
                    _nexus1 = mediator.Hero;
                    _nexus1.OnRespawned += nexus1_OnRespawned;
                    _nexus1.OnDestroyed += nexus1_OnDestroyed;
                }
                else
                {
                    _nexus2 = mediator.Hero;
                    _nexus2.OnRespawned += nexus2_OnRespawned;
                    _nexus2.OnDestroyed += nexus2_OnDestroyed;
                }
            }
        }
        /// <summary>
        /// The argument is not used; the displayed text is read from the timer's AsString at the
        /// time of the update.
        /// </summary>
        private void OnTimerUpdated(string val)
        {
            TimerValue = _destroyNexusTimer.AsString;
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// Announces the nexus in play this round and starts the countdown. A team-2 nexus is
        /// labelled RED and any other BLUE. The local hero gets the protect text when on the
        /// nexus's team, and the destroy text otherwise. For example, local team 1 and nexus team 2
        /// put '&lt;color=#FF1A00&gt;RED&lt;/color&gt;' into NEXUS_DESTOY.
        /// </summary>
        private void OnDestroyNexusRoundStarted(QuaneRelGame sender, QuaneRelGame.CastleDefenseRoundStartedArgs args)
        {
            TipVisible = true;

            string colorString;
            if (args.Nexus.TeamId == 2)
            {
                colorString = GetStringByTextAndColor("RED", RED_COLOR);
            }
            else
            {
                colorString = GetStringByTextAndColor("BLUE", BLUE_COLOR);
            }

            if (_localHero.TeamId == args.Nexus.TeamId)
            {
                // Both localized texts are used as format strings, with the colored team name as
                // argument {0}.
                Description = string.Format(Language.Get("NEXUS_PROTECT", "localization"), colorString);
            }
            else
            {
                Description = string.Format(Language.Get("NEXUS_DESTOY", "localization"), colorString);
            }
                

            // The tip is shown at once above and hidden 5000 ms later on the injected fiber.
            Fiber.Schedule(() => {
                TipVisible = false;
            }, 5000);

            _hud.CommonElementsVisible = true;
            TimerVisible = true;
            WinnerTeamVisible = false;
            
            // The static timeout is read as milliseconds; for example, 120000 runs a two-minute
            // countdown.
            int time = _networkManager.Client.StaticData.CastleDefenseTimeout;
            _destroyNexusTimer.Run(TimeSpan.FromMilliseconds(time));
            SimpleLogger.Logger.Log("Current nexus =  " + args.Nexus.ID + ", round time = " + time);
        }

        /// <summary>
        /// Publishes the round result. TeamToOppositeNexusesDestroyed is read at keys 1 and 2, the
        /// team ids used throughout this class, so both entries must exist.
        /// </summary>
        private void OnDestroyNexusRoundEnded(QuaneRelGame sender, CastleDefenseRoundEndEvent args)
        {
            FirstTeamScore = args.RoundResults.TeamToOppositeNexusesDestroyed[1];
            SecondTeamScore = args.RoundResults.TeamToOppositeNexusesDestroyed[2];
            
            _hud.CommonElementsVisible = false;
            _destroyNexusTimer.Stop();
            // YouWin is true only when the winner team id equals the local hero's team id.
            YouWin = args.WinnerTeam == _localHero.TeamId;
            WinnerTeamVisible = true;
            TimerVisible = false;
            SimpleLogger.Logger.Log("WinnerTeam = " + args.WinnerTeam);
        }

        /// <summary>
        /// A nexus respawn is only logged and leaves the HUD state unchanged; the same holds for
        /// nexus2_OnRespawned.
        /// </summary>
        private void nexus1_OnRespawned()
        {
            SimpleLogger.Logger.Log();
        }

        /// <summary>
        /// Team 1's nexus was destroyed. A local hero on team 1 gets NEXUS_OPPONENT_DESTOYED, and a
        /// hero on any other team gets NEXUS_YOU_DESTOYED. The tip hides after 4000 ms.
        /// </summary>
        private void nexus1_OnDestroyed()
        {
            TipVisible = true;

            if (_localHero.TeamId == 1)
            {
                Description = Language.Get("NEXUS_OPPONENT_DESTOYED", "localization");
            }
            else
            {
                Description = Language.Get("NEXUS_YOU_DESTOYED", "localization");
            }
            Fiber.Schedule(() =>
            {
                TipVisible = false;
            }, 4000);
            SimpleLogger.Logger.Log();
        }

        private void nexus2_OnRespawned()
        {
            SimpleLogger.Logger.Log();
        }

        /// <summary>
        /// Mirror of nexus1_OnDestroyed for _nexus2. A local hero on team 2 gets
        /// NEXUS_OPPONENT_DESTOYED, and others get NEXUS_YOU_DESTOYED; the tip hides after 4000 ms.
        /// </summary>
        private void nexus2_OnDestroyed()
        {
            TipVisible = true;
            if (_localHero.TeamId == 2)
            {
                Description = Language.Get("NEXUS_OPPONENT_DESTOYED", "localization");
            }
            else
            {
                Description = Language.Get("NEXUS_YOU_DESTOYED", "localization");
            }
            Fiber.Schedule(() =>
            {
                TipVisible = false;
            }, 4000);
            SimpleLogger.Logger.Log();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Each value below is backed by a Property&lt;T&gt; exposed for EZData binding. The plain
        /// accessor reads and writes through GetValue and SetValue, so bound views see every
        /// change.
        /// </summary>
        public Property<bool> YouWinProperty { get { return _privateYouWinProperty; } }

        public bool YouWin
        {
            get { return YouWinProperty.GetValue(); }
            set { YouWinProperty.SetValue(value); }
        }

        public Property<bool> WinnerTeamVisibleProperty { get { return _privateWinnerTeamVisibleProperty; } }

        public bool WinnerTeamVisible
        {
            get { return WinnerTeamVisibleProperty.GetValue(); }
            set { WinnerTeamVisibleProperty.SetValue(value); }
        }

        public Property<string> TimerValueProperty { get { return _privateTimerValueProperty; } }

        public string TimerValue
        {
            get { return TimerValueProperty.GetValue(); }
            set { TimerValueProperty.SetValue(value); }
        }

        public Property<bool> TimerVisibleProperty { get { return _privateTimerVisibleProperty; } }

        public bool TimerVisible
        {
            get { return TimerVisibleProperty.GetValue(); }
            set { TimerVisibleProperty.SetValue(value); }
        }

        public Property<int> FirstTeamScoreProperty { get { return _privateFirstTeamScoreProperty; } }

        public int FirstTeamScore
        {
            get { return FirstTeamScoreProperty.GetValue(); }
            set { FirstTeamScoreProperty.SetValue(value); }
        }

        public Property<int> SecondTeamScoreProperty { get { return _privateSecondTeamScoreProperty; } }

        public int SecondTeamScore
        {
            get { return SecondTeamScoreProperty.GetValue(); }
            set { SecondTeamScoreProperty.SetValue(value); }
        }

        public Property<bool> TipVisibleProperty { get { return _privateTipVisibleProperty; } }

        public bool TipVisible
        {
            get { return TipVisibleProperty.GetValue(); }
            set { TipVisibleProperty.SetValue(value); }
        }

        public Property<string> DescriptionProperty { get { return _privateDescriptionProperty; } }

        public string Description
        {
            get { return DescriptionProperty.GetValue(); }
            set { DescriptionProperty.SetValue(value); }
        }

        public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }

        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }

        #endregion

        /// <summary>
        /// Builds a Unity rich-text color tag around the text; for example, ('RED', '#FF1A00')
        /// returns '&lt;color=#FF1A00&gt;RED&lt;/color&gt;'. Setting Length to 0 empties the shared
        /// builder first.
        /// </summary>
        private string GetStringByTextAndColor(string text, string colorHext)
        {
            _colorTextBuilder.Length = 0;
            _colorTextBuilder.Append("<color=")
                .Append(colorHext)
                .Append(">")
                .Append(text)
                .Append("</color>");
            return _colorTextBuilder.ToString();
        }

        /// <summary>
        /// Undoes the subscriptions made in Configure. The nexus null checks cover a nexus that
        /// Configure did not find, and the CurrentGame check skips the game events when no game is
        /// current.
        /// </summary>
        public void Dispose()
        {
            if (_nexus1 != null)
            {
                _nexus1.OnRespawned -= nexus1_OnRespawned;
                _nexus1.OnDestroyed -= nexus1_OnDestroyed;
            }
            if (_nexus2 != null)
            {
                _nexus2.OnRespawned -= nexus2_OnRespawned;
                _nexus2.OnDestroyed -= nexus2_OnDestroyed;
            }
            if (_networkManager.Client.GameService.CurrentGame != null)
            {
                _networkManager.Client.GameService.CurrentGame.OnCastleDefenseRoundStarted -= OnDestroyNexusRoundStarted;
                _networkManager.Client.GameService.CurrentGame.OnCastleDefenseRoundEnded -= OnDestroyNexusRoundEnded;
            }
            _destroyNexusTimer.OnStringUpdated -= OnTimerUpdated;
        }
    }
}
