/*
 * Runs the post-match score screen: it hides the header and buttons, plays reward, level,
 * high-score and league steps, then lets the player share a screenshot or continue. Initialize
 * stores the match results and starts a 500 ms timer. The timer callback builds the reward
 * calculators from the static before-match XP fields and the XP already on the user entity, seeds
 * the level widgets with the old values, and starts the reward handler. Later steps are chained
 * through AnimationEventsDispatcher. Each handler moves the Animator "step" integer forward (12,
 * 13, 14) and subscribes the next handler, and most handlers remove themselves once they fire.
 * Sharing may first run a Facebook login, then waits for an authenticated client before capturing
 * and posting the screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EZData;
using Ninject;
using Tutorial;
using Tutorial.Menu;
using UI.Menu.DailyChallenges;
using UI.Menu.Score.Calculators;
using UI.Menu.Score.Handlers;
using UI.Menu.Score.Successors;
using UnityEngine;
using QuaneRel;
using QuaneRel.Common.GameBalance;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Utils;
using SlimMath;
using UnityClient;
using UnityClient.UI;
using UniRx;
using QuaneRel.Socials;

namespace UI.Menu.Score
{
    /// <summary>
    /// Data-bound context for the score window: the view binds to the Property and VariableContext
    /// members in the Properties region, and Dispose releases the event hooks and Rx subscriptions
    /// this class owns.
    /// </summary>
    public class ScoreContext : Context, IDisposable
    {
        /// <summary>
        /// Supplies the user's DB entity (XP, level, selected character) and the balance tables
        /// read throughout the reward, level and button steps.
        /// </summary>
        private readonly INetworkManager _networkManager;
        private readonly HeaderContext _header;
        private readonly FacebookService _facebookService;
        /// <summary>
        /// Rebuilt on every timer callback in Initialize and null before it, so TryShowHighScore
        /// and other calculator reads must come after that callback.
        /// </summary>
        private UserRewardCalculator _userRewardCalculator;
        private CharacterRewardCalculator _characterRewardCalculator;
        private readonly AchievementHandler _achievementHandler;
        /// <summary>
        /// Fetched from the Animator inside the timer callback; all later step handlers are chained
        /// by adding and removing delegates on its AnimationStart and AnimationFinish events.
        /// </summary>
        private AnimationEventsDispatcher _animationEventDispatcher;
        private MatchResults _matchResults;
        [Inject] public ScoreFiber Fiber { get; set; }
        [Inject] public QuaneRel.UI.Menu.Heroes.Advancement.HeroAdvancementTip HeroAdvancementTip { get; set; }
        [Inject] public TutorialDataHandler TutorialDataHandler { get; set; }
        [Inject] public IWindowsHandler WindowsHandler { get; set; }
        [Inject] public FooterHeaderMover FooterHeaderMover { get; set; }
        [Inject] public MenuTutorialManager MenuTutorialManager { get; set; }
        [Inject] public RateAppContext RateAppContext { get; set; }
        [Inject] public SmartTipHandler SmartTipHandler { get; set; }
        [Inject] public ChallengeStackContext ChallengeStackContext { get; set; }
        [Inject] public UserCharacterRewardHandler UserCharacterRewardHandler { get; set; }
        [Inject] public UserLevelUpController UserLevelUpController { get; set; }
        [Inject] public CharacterLevelUpController CharacterLevelUpController { get; set; }
        [Inject] public CharacterXpLockHandler CharacterLockHandler { get; set; }
        [Inject] public CharacterLockPopupHandler CharacterLockPopupHandler { get; set; }
        [Inject] public ContinueVisibilityHandler ContinueVisibilityHandler { get; set;}

        /// <summary>
        /// Starts as Disposable.Empty so Dispose and the re-subscribe paths can call Dispose on
        /// these fields before any real subscription exists, with no null checks.
        /// </summary>
        private IDisposable _disposable = Disposable.Empty;
        private IDisposable _checkConnectDisposable = Disposable.Empty;
        private IDisposable _shareDisposable = Disposable.Empty;

        /// <summary>
        /// Subscribes to VisibleProperty changes and to Facebook login completion; Dispose removes
        /// both hooks.
        /// </summary>
        public ScoreContext(INetworkManager networkManager, FacebookService facebookService,
            HeaderContext header, AchievementHandler achievementHandler)
        {
            _networkManager = networkManager;
            _header = header;
            _facebookService = facebookService;
            _achievementHandler = achievementHandler;

            VisibleProperty.OnChange += visibleProperty_OnChange;

            PlayerCharacterXP = string.Empty;

            _facebookService.OnLoginFinished += OnFBLogin;
        }

        /// <summary>
        /// Reads the static UserXpBeforeMatch and CharacterXpBeforeMatch values at call time
        /// together with _matchResults, so those statics and the field must be set before this
        /// runs.
        /// </summary>
        private void ConfigureCalculators()
        {
            _userRewardCalculator = new UserRewardCalculator(_networkManager, TutorialDataHandler, _matchResults, UserXpBeforeMatch);
            _characterRewardCalculator = new CharacterRewardCalculator(_networkManager, TutorialDataHandler, _matchResults, CharacterXpBeforeMatch);
        }

        /// <summary>
        /// Seeds the user and class level widgets with the pre-match level and progress so the
        /// display starts from the old state, and gives the reward handler the XP gains; Init here
        /// must precede the handler's Start call in Initialize.
        /// </summary>
        private void ConfigureUserCharacter()
        {
            UserXpLevel.Level = _userRewardCalculator.OldLevel;
            UserXpLevel.LevelProgress = _userRewardCalculator.OldLevelProgress;
            UserCharacterRewardHandler.MatchResults = _matchResults;
            UserCharacterRewardHandler.Score = this;
            UserCharacterRewardHandler.GainedUserXp = _userRewardCalculator.GainedUserXp;
            UserCharacterRewardHandler.GainedCharacterXp = _characterRewardCalculator.GainedCharacterXp;
            UserCharacterRewardHandler.Init();

            // The class name is lowercased from the selected character's class before it is passed
            // to the level widget.
            CharacterClassLevel.ClassName = _networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.Class.Name.ToLower();
            CharacterClassLevel.ClassLevel = _characterRewardCalculator.OldLevel;
            CharacterClassLevel.ProgressLevel = _characterRewardCalculator.OldLevelProgress;

            SimpleLogger.Logger.Log("User level Up: " + _userRewardCalculator.IsLevelUp);
        }

        /// <summary>
        /// Static snapshot shared by every instance, meant to be filled before the score screen
        /// opens; of these fields, only the two XP values are read in this class, by
        /// ConfigureCalculators.
        /// </summary>
        public static StockV		CharacterStockBeforeMatch;
        public static StockV		MaxCapBeforeMatch;
        public static int 			UserXpBeforeMatch;
        public static int 			CharacterXpBeforeMatch;
        public static int 			CoinsBeforeMatch;
        public static int			CrystalsBeforeMatch;

        /// <summary>
        /// Fills the snapshot with fixed values: empty stocks, 100 coins and 5 crystals.
        /// </summary>
        private void TestConfiguration()
        {
            CharacterStockBeforeMatch = default(StockV);
            MaxCapBeforeMatch = default(StockV);
            CoinsBeforeMatch = 100;
            CrystalsBeforeMatch = 5;
        }

        /// <summary>
        /// Builds a one-player result and writes the after-match XP back to the entities, so the
        /// calculators see a gain: user XP 40 + 366 = 406, character XP 80 + 166 = 246.
        /// </summary>
        private MatchResults TestMatchResults()
        {
            UserXpBeforeMatch = 40;
            CharacterXpBeforeMatch = 80;
            MatchResults testMatchResults = new MatchResults();
            testMatchResults.PotionsGained = 4;
            testMatchResults.CoinsGained = 475;
            testMatchResults.GoldGained = 4;

            // The calculator is given the starting character XP but is not asked for a reward
            // here; the character XP is the fixed 166 set below.
            var calc = new KillsRewardCalculator(_networkManager);
            calc.CharacterXp = CharacterXpBeforeMatch;
            var StatsEntry = new StatsEntry(1);
            StatsEntry.Deaths = 1;
            StatsEntry.CharacterXP = 166;
            StatsEntry.UserXP = 366;

            StatsEntry.UserId = 1;
            StatsEntry.Place = 1;

            testMatchResults.UserId = 1;
            testMatchResults.Stats = new StatsEntry[] { StatsEntry };
            _networkManager.Client.User.DbEntity.UpdateableData.XP = UserXpBeforeMatch + StatsEntry.UserXP;
            _networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.XP = CharacterXpBeforeMatch + StatsEntry.CharacterXP;

            return testMatchResults;
        }
        
        /// <summary>
        /// Starts the user at 1600 XP and the character at 1900 XP, with no deaths and sixth place.
        /// The character gain comes from KillsRewardCalculator using the entry's default kills,
        /// assists and one-shot counts, and the user ends at 1600 + 22 = 1622.
        /// </summary>
        private MatchResults TestMatchResultsCharacterGetLocked()
        {
            UserXpBeforeMatch = 1600;
            CharacterXpBeforeMatch = 1900;
            MatchResults testMatchResults = new MatchResults();
            testMatchResults.PotionsGained = 4;
            testMatchResults.CoinsGained = 475;
            testMatchResults.GoldGained = 4;

            var calc = new KillsRewardCalculator(_networkManager);
            calc.CharacterXp = CharacterXpBeforeMatch;
            var StatsEntry = new StatsEntry(1);
            StatsEntry.Deaths = 0;
            StatsEntry.CharacterXP = calc.GetRewardXP(StatsEntry.Kills, StatsEntry.Assists, StatsEntry.OneShotKills);
            StatsEntry.UserXP = 22;

            StatsEntry.UserId = 1;
            StatsEntry.Place = 6;

            testMatchResults.UserId = 1;
            testMatchResults.Stats = new StatsEntry[] { StatsEntry };
            _networkManager.Client.User.DbEntity.UpdateableData.XP = UserXpBeforeMatch + StatsEntry.UserXP;
            _networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.XP = CharacterXpBeforeMatch + StatsEntry.CharacterXP;

            return testMatchResults;
        }

        /// <summary>
        /// Places the character at the last XP point of the highest level its tier allows:
        /// GetMinXPForLevel(maxLevel + 1) - 1. For example, if the level after the cap starts at
        /// 5000 XP, the character starts at 4999, and any reward XP from the calculator is added on
        /// top.
        /// </summary>
        private MatchResults TestMatchResultsCharacterAlwaysLocked()
        {
            UserXpBeforeMatch = 1320;
            _networkManager.Client.User.DbEntity.UpdateableData.XP = UserXpBeforeMatch;

            // Max level comes from the tier info for the character's NewTierMaxNr, and the XP
            // thresholds come from the class balance for that level.
            var maxLevel = _networkManager.Client.Balance.SharedCharacter.GetNewTierInfo(_networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.NewTierMaxNr).MaxLevel;
            var minCharacterXp = _networkManager.Client.Balance.Player.Class(_networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.Class).GetMinXPForLevel(maxLevel);
            var maxCharacterXp = _networkManager.Client.Balance.Player.Class(_networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.Class).GetMinXPForLevel(maxLevel + 1) - 1;
            CharacterXpBeforeMatch = maxCharacterXp;
            SimpleLogger.Logger.Log("maxCharacterLevel = " + maxLevel + ", minCharacterXp = " + minCharacterXp + ", maxCharacterXp = " + maxCharacterXp);

            MatchResults testMatchResults = new MatchResults();
            testMatchResults.PotionsGained = 4;
            testMatchResults.CoinsGained = 475;
            testMatchResults.GoldGained = 4;

            var calc = new KillsRewardCalculator(_networkManager);
            calc.CharacterXp = CharacterXpBeforeMatch;
            var StatsEntry = new StatsEntry(1);
            StatsEntry.Deaths = 3;
            StatsEntry.CharacterXP = calc.GetRewardXP(StatsEntry.Kills, StatsEntry.Assists, StatsEntry.OneShotKills);
            StatsEntry.UserXP = 22;

            StatsEntry.UserId = 1;
            StatsEntry.Place = 6;

            testMatchResults.UserId = 1;
            testMatchResults.Stats = new StatsEntry[] { StatsEntry };
            _networkManager.Client.User.DbEntity.UpdateableData.XP = UserXpBeforeMatch + StatsEntry.UserXP;
            _networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.XP = CharacterXpBeforeMatch + StatsEntry.CharacterXP;

            return testMatchResults;
        }

        /// <summary>
        /// Unlike the always-locked setup, no 1 is subtracted here, so the character starts exactly
        /// at the first XP of the level above the tier cap. The user goes from 100 to 200 XP.
        /// </summary>
        private MatchResults TestMatchResultsCharacterUnlocked()
        {
            UserXpBeforeMatch = 100;
            _networkManager.Client.User.DbEntity.UpdateableData.XP = UserXpBeforeMatch;

            var maxLevel = _networkManager.Client.Balance.SharedCharacter.GetNewTierInfo(_networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.NewTierMaxNr).MaxLevel;
            var minCharacterXp = _networkManager.Client.Balance.Player.Class(_networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.Class).GetMinXPForLevel(maxLevel);
            var maxCharacterXp = _networkManager.Client.Balance.Player.Class(_networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.Class).GetMinXPForLevel(maxLevel + 1);
            CharacterXpBeforeMatch = maxCharacterXp;
            MatchResults testMatchResults = new MatchResults();
            testMatchResults.PotionsGained = 1;
            testMatchResults.CoinsGained = 50;
            testMatchResults.GoldGained = 30;

            var calc = new KillsRewardCalculator(_networkManager);
            calc.CharacterXp = CharacterXpBeforeMatch;
            var StatsEntry = new StatsEntry(1);
            StatsEntry.Deaths = 3;
            StatsEntry.CharacterXP = calc.GetRewardXP(StatsEntry.Kills, StatsEntry.Assists, StatsEntry.OneShotKills);
            StatsEntry.UserXP = 100;

            StatsEntry.UserId = 1;
            StatsEntry.Place = 2;

            testMatchResults.UserId = 1;
            testMatchResults.Stats = new StatsEntry[] { StatsEntry };
            _networkManager.Client.User.DbEntity.UpdateableData.XP = UserXpBeforeMatch + StatsEntry.UserXP;
            _networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.XP = CharacterXpBeforeMatch + StatsEntry.CharacterXP;

            return testMatchResults;
        }

        /// <summary>
        /// Only showing the context reacts: the header is snapped into place. Hiding it does
        /// nothing here.
        /// </summary>
        private void visibleProperty_OnChange()
        {
            if (Visible)
            {
                FooterHeaderMover.ShowHeaderImmediately();
            }
        }

        public void TryShowOffers()
        {
        }

        public void Stop()
        {
        }

        public MatchResults MatchResults { get { return _matchResults; } }

        /// <summary>
        /// A null result returns before any state changes, so the previous results, visibility
        /// flags and subscriptions stay as they were.
        /// </summary>
        public void Initialize(MatchResults matchResults)
        {
            if (matchResults == null)
            {
                return;
            }

            // Achievements are queued from the player's own stats before any UI state is touched.
            FillAhievementHandler(matchResults.MyStats);

            _header.Visible = false;

            // The handler receives the property before ContinueVisible is reset to false below.
            ContinueVisibilityHandler.Configure(ContinueVisibleProperty);
            ContinueVisible = false;
            ShareButtonVisible = false;
            ContinueButtonVisible = false;
            LevelsVisible = false;
            XPNextLevelVisible = false;
            XPNextCharacterLevelVisible = false;

            var nickname = _networkManager.Client.User.DbEntity.Nickname;
            // A null or empty nickname falls back to the localized stub text.
            Nickname = !string.IsNullOrEmpty(nickname) ? nickname : Language.Get("STUB_NICKNAME", "localization");

            // Must be assigned before the timer fires, because ConfigureCalculators and the league
            // reward read this field.
            _matchResults = matchResults;
            // The 500 ms delay runs in a subscription kept in _disposable, so Dispose cancels it
            // if the context is torn down before it fires.
            _disposable = Observable.Timer(TimeSpan.FromMilliseconds(500)).Subscribe(_ =>
            {
                ConfigureCalculators();
                ConfigureUserCharacter();
                ScoreLeagueHandler.Configure();
                ScoreLeagueHandler.SetReward(matchResults);


                SimpleLogger.Logger.Log("CharacterClassLevel.ClassLevel = " + CharacterClassLevel.ClassLevel + ", CharacterClassLevel.ProgressLevel = " + CharacterClassLevel.ProgressLevel);
                SimpleLogger.Logger.Log("Level up = " + _characterRewardCalculator.IsLevelUp + ", GainedCharacterXp = " + _characterRewardCalculator.GainedCharacterXp);

                // Animator must already be bound when the timer fires, because GetComponent is
                // called on it here.
                _animationEventDispatcher = Animator.GetComponent<AnimationEventsDispatcher>();
                // ShowLevels is a one-shot handler: on the next animation start the level widgets
                // appear, and the handler unsubscribes itself.
                _animationEventDispatcher.AnimationStart += ShowLevels;

                UserCharacterRewardHandler.Start();
            });
        }

        /// <summary>
        /// Queues nothing until every tutorial is complete. After that, first place and zero deaths
        /// are checked separately, so one match can queue both entries, each an id prefixed with
        /// the app bundle identifier and passed 100.
        /// </summary>
        private void FillAhievementHandler(StatsEntry myStats)
        {
            if (!TutorialDataHandler.AllTutorialCompleted)
            {
                return;
            }

            if (myStats.Place == 1)
            {
                // submit first place achievement
                _achievementHandler.AddAhievementForSubmit(Application.bundleIdentifier + ".take_firstplace_in_battle", 100);
            }

            if (myStats.Deaths == 0)
            {
                // submit survive achievement
                _achievementHandler.AddAhievementForSubmit(Application.bundleIdentifier + ".survive_whole_round", 100);
            }
        }

        /// <summary>
        /// Removes itself first so later animation starts do not reset the levels.
        /// </summary>
        private void ShowLevels()
        {
            _animationEventDispatcher.AnimationStart -= ShowLevels;
            LevelsVisible = true;
        }

        /// <summary>
        /// Equality means this match's gained user XP matches the stored maximum per match, so the
        /// high-score step runs. Step 12 shows the label on animation start and moves on to the
        /// league step on animation finish. In any other case, the league step runs at once. This
        /// method needs the timer callback in Initialize to have run.
        /// </summary>
        public void TryShowHighScore()
        {
            if (_networkManager.Client.User.DbEntity.MaxUserXPForMatch == _userRewardCalculator.GainedUserXp)
            {
                _animationEventDispatcher.AnimationStart += SetHighScoreLabelVisible;
                _animationEventDispatcher.AnimationFinish += TryShowLeague;
                Animator.SetInteger("step", 12);
            }
            else
            {
                TryShowLeague();
            }
        }

        private void SetHighScoreLabelVisible()
        {
            _animationEventDispatcher.AnimationStart -= SetHighScoreLabelVisible;
            UserCharacterRewardHandler.IsHighestScore = true;
        }

        /// <summary>
        /// Removing the handler is harmless when this was called directly from TryShowHighScore,
        /// because removing an absent delegate from a C# event does nothing. The league step 13
        /// runs only after all tutorials and when the league reward has coins. In any other case,
        /// the buttons step runs at once.
        /// </summary>
        private void TryShowLeague()
        {
            _animationEventDispatcher.AnimationFinish -= TryShowLeague;
            if (TutorialDataHandler.AllTutorialCompleted && MatchResults.LeagueReward.Coins > 0)
            {
                _animationEventDispatcher.AnimationStart += SetLeagueVisible;
                _animationEventDispatcher.AnimationFinish += ShowButtons;
                Animator.SetInteger("step", 13);
            }
            else
            {
                ShowButtons();
            }
        }

        /// <summary>
        /// Shows the league panel on the step's animation start, then unsubscribes so it fires
        /// once.
        /// </summary>
        private void SetLeagueVisible()
        {
            ScoreLeagueHandler.Visible = true;
            _animationEventDispatcher.AnimationStart -= SetLeagueVisible;
        }

        /// <summary>
        /// User XP to the next level is always computed. Character XP to the next level is computed
        /// and shown only when the character's level is not equal to its tier's max level, so a
        /// capped character shows no character-XP hint. Step 14 then reveals the buttons on
        /// animation start.
        /// </summary>
        private void ShowButtons()
        {
            XpToUserNextLevel = _networkManager.Client.Balance.Player.GetXPDeltaToNextLevelByCurrentXp(_networkManager.Client.User.DbEntity.XP);
            var maxLevel =
                _networkManager.Client.Balance.SharedCharacter.GetNewTierInfo(
                    _networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.NewTierMaxNr).MaxLevel;
            if (_networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.Level != maxLevel)
            {
                var characterBalance = _networkManager.Client.StaticData.GameBalance.Player.Class(_networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.Class);
                XpToCharacterNextLevel = characterBalance.GetXPDeltaToNextLevelByCurrentXp(_networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.XP);
                XPNextCharacterLevelVisible = true;
            }
            XPNextLevelVisible = true;
            _animationEventDispatcher.AnimationStart += SetButtonsVisible;
            Animator.SetInteger("step", 14);
        }

        /// <summary>
        /// A hero-advancement prompt appears only for a character that has not hit the absolute max
        /// level but has hit the max of its current tier. The automatic tip is tried first, and the
        /// crystal unlock popup is shown only if the tip did not show.
        /// </summary>
        private void SetButtonsVisible()
        {
            var character = _networkManager.Client.User.DbEntity.SelectedCharacter;
            if (!BalanceUtils.CharacterReachedMaxLevel(_networkManager, character))
            {
                var maxCharacterLevelInTier = BalanceUtils.CharacterReachedfMaxLevelInTier(_networkManager, character);
                if (maxCharacterLevelInTier)
                {
                    var showAuto = HeroAdvancementTip.TryAutomaticallyShow(character);
                    if (!showAuto)
                    {
                        HeroAdvancementTip.UnlockTierForCrystalsPopup.Show();
                    }
                }
            }

            _animationEventDispatcher.AnimationStart -= SetButtonsVisible;
            // Share stays hidden, as set in Initialize, until all tutorials are done, and after
            // that it is hidden for players marked under age. Continue always becomes visible.
            if (TutorialDataHandler.AllTutorialCompleted)
            {
                ShareButtonVisible = !SettingsDataSerializer.Instance.SettingsData.UnderAge;
            }
            ContinueButtonVisible = true;
            AudioManager.Instance.PlayUISound(MenuSound.UI.MatchScoreContinueButtonsShow, SoundPriority.High, false, false);
        }
        [Inject] public ScoreLeagueHandler ScoreLeagueHandler { get; set; }
        [Inject] public FacebookHandler FacebookHandler { get; set; }
        [Inject] public DialogPopup DialogPopup { get; set; }

        /// <summary>
        /// When there is no Facebook session with publish rights, the share is deferred:
        /// _shareAfterLogin is set, network updates are paused during the login, and OnFBLogin
        /// resumes the flow.
        /// </summary>
        public void Share()
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low, false, false);

            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent(UIParameter.Match_results, "share");

            if (!_facebookService.IsLoggedIn || !_facebookService.CanPublish)
            {
                SimpleLogger.Logger.Log<ScoreContext>("Login to FB to share");

                _shareAfterLogin = true;
                NetworkManager.Instance.EnableUpdate = false;

                _facebookService.Login(false, false);
            }
            else
            {
                DoShare();
            }
        }

        /// <summary>
        /// Acts only when the login was started by Share, so logins started elsewhere are ignored.
        /// The flag is cleared and network updates are re-enabled whether the login succeeded or
        /// failed.
        /// </summary>
        void OnFBLogin(bool success)
        {
            if (_shareAfterLogin)
            {
                _shareAfterLogin = false;
                _networkManager.EnableUpdate = true;

                if (success)
                {
                    SimpleLogger.Logger.Log<ScoreContext>("Check server connection before sharing");
                    // Any earlier polling subscription is disposed so only one wait for
                    // authentication runs at a time.
                    _checkConnectDisposable.Dispose();
                    // Every 20 frames the client state is checked, and the share proceeds on the
                    // first tick where the client is Authenticated. The subscription is disposed inside
                    // its own handler, so DoShare runs once per login.
                    _checkConnectDisposable = Observable.Where(Observable.IntervalFrame(20, FrameCountType.Update),
                        (long ok) => _networkManager.Client.State == QuaneRel.Client.ClientState.Authenticated).Subscribe(_ =>
                        {
                            SimpleLogger.Logger.Log<ScoreContext>("Continue to share scores after fb-login");

                            _checkConnectDisposable.Dispose();
                            DoShare();
                        });
                }
                else
                {
                    SimpleLogger.Logger.Log<ScoreContext>("Cancel score sharing: fb-login failed");
                }

            }
        }

        /// <summary>
        /// Saves the anti-aliasing level, sets it to 0, waits two frames so rendering picks up the
        /// new setting, then runs the capture coroutine. The saved level is restored when the
        /// coroutine completes.
        /// </summary>
        void DoShare()
        {
            SimpleLogger.Logger.Log<ScoreContext>("Invoke prepare a picture...");

            _aaliasing = QualitySettings.antiAliasing;
            QualitySettings.antiAliasing = 0;
            Observable.TimerFrame(2, FrameCountType.Update).Subscribe(_ =>
            {
                // Any share coroutine still running is disposed before a new one starts.
                _shareDisposable.Dispose();
                _shareDisposable = Observable.FromCoroutine(_DoShare).Subscribe(__ =>
                {
                    _shareDisposable.Dispose();
                    QualitySettings.antiAliasing = _aaliasing;
                });
            });
        }

        /// <summary>
        /// Anti-aliasing level saved by DoShare and restored after the capture coroutine ends.
        /// </summary>
        int _aaliasing;

        /// <summary>
        /// Waiting for end of frame lets ReadPixels copy a fully rendered frame. The whole screen
        /// is read into an RGB24 texture without mipmaps and encoded as PNG.
        /// </summary>
        IEnumerator _DoShare()
        {
            yield return new WaitForEndOfFrame();

            SimpleLogger.Logger.Log<ScoreContext>("Prepare a picture to share");

            int width = Screen.width;
            int height = Screen.height;

            var tex = new Texture2D(width, height, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);

            // The loading indicator stays on until the Graph API callback below turns it off,
            // whatever the outcome.
            LoadingManager.singleton.SetLoading(true);

            tex.Apply();
            byte[] screenshot = tex.EncodeToPNG();

            var wwwForm = new WWWForm();
            // Time.time in the file name keeps names different between shares in one session.
            string picName = "Match results_" + Time.time + ".png";
            wwwForm.AddBinaryData("image", screenshot, picName);
            wwwForm.AddField("name", "Hey guys! Check out my battle results!");

            SimpleLogger.Logger.Log<ScoreContext>("Post a score screenshot");

            Facebook.Unity.FB.API("me/photos", Facebook.Unity.HttpMethod.POST,
                resp =>
                {
                    SimpleLogger.Logger.Log<ScoreContext>("Score share result: error "
                        + (!string.IsNullOrEmpty(resp.Error) ? resp.Error : "FALSE")
                        + ", cancelled " + resp.Cancelled.ToString());

                    LoadingManager.singleton.SetLoading(false);

                    // An error shows the failure dialog. A cancelled post shows nothing. A
                    // successful post shows the success dialog and hides the share button, so the
                    // same screen cannot be posted twice.
                    if (!string.IsNullOrEmpty(resp.Error))
                    {
                        DialogPopup.Init(() => true, DialogPopup.ButtonColor.BLUE);
                        DialogPopup.Show(Language.Get("FB_SHARING_ERROR", "localization"), true);
                    }
                    else if (!resp.Cancelled)
                    {
                        DialogPopup.Init(() => true, DialogPopup.ButtonColor.BLUE);
                        DialogPopup.Show(Language.Get("FB_SHARING_SUCCESS", "localization"), true);

                        ShareButtonVisible = false;
                    }
                }
            , wwwForm);
        }

        /// <summary>
        /// Finished starts with an empty delegate, so invoking it needs no null check.
        /// ScoreFinished has no default, so Continue checks it before invoking.
        /// </summary>
        public event Action Finished = () => { };

		public event Action ScoreFinished;

        /// <summary>
        /// Closes the score window and clears the stored match results. Then the tutorial flow is
        /// chosen in order: an uncompleted phase 2 starts, or else an uncompleted phase 3 starts,
        /// or else the core rate-app prompt is tried. If that prompt does not show, the update
        /// rate-app prompt is tried, and when that returns true the heroes reminder is tried.
        /// </summary>
        public void Continue()
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low, false, false);

            FuseboxxManager.Instance.EventHadnler.RegisterUIEvent(UIParameter.Match_results, "continue");

            FooterHeaderMover.ShowFooterImmediately();
            EntitiesRepository.Instance.MatchResults = null;
            WindowsHandler.CloseScoreWindow();

            // Challenges are started only while tutorials are still incomplete, and this runs
            // before the phase checks below.
            if (!TutorialDataHandler.AllTutorialCompleted)
            {
                ChallengeStackContext.TryStartChallenge();
            }

            if (MenuTutorialManager.TutorialDataHandler.IsPhase2Completed != PhaseResult.Completed)
            {
                MenuTutorialManager.BeginPhase2();
            }
            else if (MenuTutorialManager.TutorialDataHandler.IsPhase3Completed != PhaseResult.Completed)
            {
                MenuTutorialManager.BeginPhase3();
            }
            else if (!RateAppContext.TryCoreRateApp())
            {
                if (RateAppContext.TryUpdateRateApp())
                {
                    SmartTipHandler.TryShowGoToHeroesReminder();
                }
            }

            // Restores the header that Initialize hid, before subscribers of ScoreFinished run.
            _header.Visible = true;

            if (ScoreFinished != null)
            {
                ScoreFinished();
            }
        }

        /// <summary>
        /// Removes the two event hooks added in the constructor and disposes the timer, share and
        /// connection-polling subscriptions.
        /// </summary>
        public void Dispose()
        {
            VisibleProperty.OnChange -= visibleProperty_OnChange;
            _facebookService.OnLoginFinished -= OnFBLogin;

            _disposable.Dispose();
            _shareDisposable.Dispose();
            _checkConnectDisposable.Dispose();
        }

        /// <summary>
        /// Set by Share when a login must happen first; OnFBLogin reads it and clears it.
        /// </summary>
        private bool _shareAfterLogin;

        #region Properties

        /// <summary>
        /// Each bindable value below follows one pattern: a private EZData Property exposed for
        /// binding, plus a plain wrapper that gets or sets its value.
        /// </summary>
        private readonly Property<string> _privatePlayerCharacterXPProperty = new Property<string>();
        public Property<string> PlayerCharacterXPProperty
        {
            get { return _privatePlayerCharacterXPProperty; }
        }

        public string PlayerCharacterXP
        {
            get { return PlayerCharacterXPProperty.GetValue(); }
            set { PlayerCharacterXPProperty.SetValue(value); }
        }

        /// <summary>
        /// The constructor subscribes to this property's OnChange to snap the header into view when
        /// the context is shown.
        /// </summary>
        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
        public Property<bool> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }

        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }

        /// <summary>
        /// Injected panel kept in a VariableContext so views bound to the context follow a
        /// replacement panel.
        /// </summary>
        [Inject]
        public UI.Menu.Score.Successors.CharacterSpecsPanel CharacterSpecs
        {
            get { return CharacterSpecsEzVariableContext.Value; }
            set { CharacterSpecsEzVariableContext.Value = value; }
        }

        public readonly VariableContext<CharacterSpecsPanel> CharacterSpecsEzVariableContext = new VariableContext<CharacterSpecsPanel>();

        /// <summary>
        /// ConfigureUserCharacter writes the pre-match level and progress into this context before
        /// the reward animation starts.
        /// </summary>
        [Inject]
        public UserLevelContext UserXpLevel
        {
            get { return UserLevelEzVariableContext.Value; }
            set { UserLevelEzVariableContext.Value = value; }
        }

        public readonly VariableContext<UserLevelContext> UserLevelEzVariableContext = new VariableContext<UserLevelContext>();

        /// <summary>
        /// Receives the lowercased class name and the pre-match class level and progress in
        /// ConfigureUserCharacter.
        /// </summary>
        [Inject]
        public SimpleCharacterLevelContext CharacterClassLevel
        {
            get { return CharacterXpLevelEzVariableContext.Value; }
            set { CharacterXpLevelEzVariableContext.Value = value; }
        }

        public readonly VariableContext<SimpleCharacterLevelContext> CharacterXpLevelEzVariableContext = new VariableContext<SimpleCharacterLevelContext>();

        private readonly Property<string> _privateNicknameProperty = new Property<string>();
        public Property<string> NicknameProperty
        {
            get { return _privateNicknameProperty; }
        }

        public string Nickname
        {
            get { return NicknameProperty.GetValue(); }
            set { NicknameProperty.SetValue(value); }
        }

        /// <summary>
        /// Passed to ContinueVisibilityHandler in Initialize; ContinueButtonVisible below is a
        /// separate flag, set true in SetButtonsVisible.
        /// </summary>
        private readonly Property<bool> _privateContinueVisibleProperty = new Property<bool>();
        public Property<bool> ContinueVisibleProperty
        {
            get { return _privateContinueVisibleProperty; }
        }

        public bool ContinueVisible
        {
            get { return ContinueVisibleProperty.GetValue(); }
            set { ContinueVisibleProperty.SetValue(value); }
        }

        private readonly Property<bool> _privateContinueButtonVisible = new Property<bool>();
        public Property<bool> ContinueButtonVisibleProperty
        {
            get { return _privateContinueButtonVisible; }
        }

        public bool ContinueButtonVisible
        {
            get { return ContinueButtonVisibleProperty.GetValue(); }
            set { ContinueButtonVisibleProperty.SetValue(value); }
        }

        private readonly Property<bool> _privateShareButtonVisible = new Property<bool>();
        public Property<bool> ShareButtonVisibleProperty
        {
            get { return _privateShareButtonVisible; }
        }

        public bool ShareButtonVisible
        {
            get { return ShareButtonVisibleProperty.GetValue(); }
            set { ShareButtonVisibleProperty.SetValue(value); }
        }

        private readonly Property<bool> _privateLevelsVisibleProperty = new Property<bool>();
        public Property<bool> LevelsVisibleProperty
        {
            get { return _privateLevelsVisibleProperty; }
        }

        public bool LevelsVisible
        {
            get { return LevelsVisibleProperty.GetValue(); }
            set { LevelsVisibleProperty.SetValue(value); }
        }

        /// <summary>
        /// Must be bound before Initialize's timer fires. The step handlers drive it through the
        /// integer parameter "step".
        /// </summary>
        private readonly Property<Animator> _privateAnimatorProperty = new Property<Animator>();
        public Property<Animator> AnimatorProperty
        {
            get { return _privateAnimatorProperty; }
        }

        public Animator Animator
        {
            get { return AnimatorProperty.GetValue(); }
            set { AnimatorProperty.SetValue(value); }
        }

        private readonly Property<bool> _privateXPNextLevelVisibleProperty = new Property<bool>();
        public Property<bool> XPNextLevelVisibleProperty
        {
            get { return _privateXPNextLevelVisibleProperty; }
        }

        public bool XPNextLevelVisible
        {
            get { return XPNextLevelVisibleProperty.GetValue(); }
            set { XPNextLevelVisibleProperty.SetValue(value); }
        }

        private readonly Property<bool> _privateXPNextCharacterLevelVisibleProperty = new Property<bool>();
        public Property<bool> XPNextCharacterLevelVisibleProperty
        {
            get { return _privateXPNextCharacterLevelVisibleProperty; }
        }

        public bool XPNextCharacterLevelVisible
        {
            get { return XPNextCharacterLevelVisibleProperty.GetValue(); }
            set { XPNextCharacterLevelVisibleProperty.SetValue(value); }
        }

        /// <summary>
        /// Filled in ShowButtons from the balance table, using the user's current XP after the
        /// match.
        /// </summary>
        private readonly Property<int> _privateXpToUserNextLevelProperty = new Property<int>();
        public Property<int> XpToUserNextLevelProperty
        {
            get { return _privateXpToUserNextLevelProperty; }
        }

        public int XpToUserNextLevel
        {
            get { return XpToUserNextLevelProperty.GetValue(); }
            set { XpToUserNextLevelProperty.SetValue(value); }
        }

        /// <summary>
        /// Filled only when the character is below its tier's max level; otherwise it keeps its
        /// previous value and stays hidden.
        /// </summary>
        private readonly Property<int> _privateXpToCharacterNextLevelProperty = new Property<int>();
        public Property<int> XpToCharacterNextLevelProperty
        {
            get { return _privateXpToCharacterNextLevelProperty; }
        }

        public int XpToCharacterNextLevel
        {
            get { return XpToCharacterNextLevelProperty.GetValue(); }
            set { XpToCharacterNextLevelProperty.SetValue(value); }
        }

        #endregion
    }
}
