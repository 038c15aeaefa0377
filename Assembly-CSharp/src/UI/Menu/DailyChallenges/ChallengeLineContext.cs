/*
 * Drives one row of the daily challenge list: it holds bindable values that the row's view reads,
 * fills them from a server-side user challenge, and runs the reward collection sequence. Configure
 * must run first, because it sets the stack context that PreviousChallengeInfo reads from and it
 * copies the fixed fields. The row can show either a stored snapshot (LoadSerializedValues,
 * InitCounterData) or the live server values (ReloadActualValues), and ChallengeChanged compares
 * the two counters. Collect waits 20 frames, CollectReward flies the reward toward the header
 * slot, and FinishCollect sends the collect request and marks the row collected. ToChallengeInfo
 * builds a ChallengeInfo of the same type that ChallengeSerializationHandler stores and
 * PreviousChallengeInfo reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EZData;
using QuaneRel;
using QuaneRel.Db.Model;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.SmartChallengeSettings;
using QuaneRel.MasterServer.SmartChallenges;
using static QuaneRel.UI.Menu.Leagues.LeagueProgress;
using QuaneRel.Utils;
using UniRx;
using UnityClient;
using UnityEngine;
using Time = UnityEngine.Time;

namespace UI.Menu.DailyChallenges
{
    public class ChallengeLineContext : Context
    {
        private readonly INetworkManager _networkManager;
        private readonly HeaderContext _header;
        private ChallengeStackContext _stackContext;
        private AudioManager _audioManager;

        /// <summary>
        /// Caches the AudioManager singleton at construction; CollectReward uses both this cached
        /// instance and AudioManager.Instance.
        /// </summary>
        public ChallengeLineContext(INetworkManager networkManager, HeaderContext header)
        {
            _networkManager = networkManager;
            _header = header;
            _audioManager = AudioManager.Instance;
        }

        public UserSmartChallenge UserChallengeData { get; private set; }
        public ChallengeCounter Counter { get { return _counter; } }

        /// <summary>
        /// Must be called before any member that reads PreviousChallengeInfo, which dereferences
        /// the stack context set here. Value starts at -1, and the row starts hidden and fully
        /// transparent. Description holds the raw challenge name until a Load or Reload call
        /// replaces it with the localized title.
        /// </summary>
        public void Configure(UserSmartChallenge userChallengeData, ChallengeStackContext stackContext)
        {
            _stackContext = stackContext;
            UserChallengeData = userChallengeData;

            Id = UserChallengeData.Id;
            Description = UserChallengeData.SmartChallenge.Name;
            Max = UserChallengeData.SmartChallenge.SuccessCounterCriteria;
            RewardValue = (int)UserChallengeData.SmartChallenge.RewardBaseValue;
            RewardCategory = (int)UserChallengeData.SmartChallenge.RewardCategory;
            Value = -1;
            Visible = false;
            Alpha = 0;
        }

        /// <summary>
        /// Replaces the held data with the entry of the same Id from the service's current
        /// challenge list; First throws InvalidOperationException if that id is no longer in the
        /// list.
        /// </summary>
        public void ReloadUserChallengeData()
        {
            UserChallengeData = _networkManager.Client.MasterService.SmartChallengeService.Challenges.First(ud => ud.Id == UserChallengeData.Id);
        }

        /// <summary>
        /// Hands the counter the stored counter and then the given challenge's SuccessCounter,
        /// along with the slider property. A stored record for this challenge must exist, since
        /// PreviousChallengeInfo.Counter is read without a null check. Unlike ReloadActualValues,
        /// this does not replace UserChallengeData.
        /// </summary>
        public void InitCounterData(UserSmartChallenge userChallengeData)
        {
            SimpleLogger.Logger.Log<ChallengeLineContext>(string.Format("InitCounterData -> " +
                                                  "Description = {0}, " +
                                                  "PreviousChallengeInfo.Counter = {1}, " +
                                                  "userChallengeData.SuccessCounter = {2}", Description,
                PreviousChallengeInfo.Counter, userChallengeData.SuccessCounter));
            _counter.SetData(PreviousChallengeInfo.Counter, userChallengeData.SuccessCounter, SliderProperty,
                1.5f);
        }

        /// <summary>
        /// Shows live server values and replaces the held challenge data. Example: SuccessCounter
        /// 10, Max 10 and Status Completed give Progress "10/10", CanBeCollected true, Collected
        /// false and Active false.
        /// </summary>
        public void ReloadActualValues(UserSmartChallenge userChallengeData)
        {
            UserChallengeData = userChallengeData;

            Description = GetChallengeDisplayName(UserChallengeData);
            // Max is a float, and a whole-number float prints without decimals, so a criterion of
            // 10 shows as "10".
            Progress = UserChallengeData.SuccessCounter + "/" + Max;
            Slider = UserChallengeData.SuccessCounter;
            Collected = UserChallengeData.Status == UserSmartChallengeStatus.Collected;
            CanBeCollected = UserChallengeData.Status == UserSmartChallengeStatus.Completed;
            RewardValue = (int)UserChallengeData.SmartChallenge.RewardBaseValue;
            RewardCategory = (int)UserChallengeData.SmartChallenge.RewardCategory;
            Active = !CanBeCollected && !Collected;

            Debug.Log(UserChallengeData.SmartChallenge.Name + ", CanBeCollected = " + CanBeCollected);

            // ChallengeChanged is read after UserChallengeData was replaced above, so it compares
            // the stored counter with the new value. The completion sound plays only when progress
            // moved since the snapshot and the challenge now awaits collection.
            if (ChallengeChanged && CanBeCollected)
            {
                AudioManager.Instance.PlayUISound(MenuSound.UI.ChallCompleted, SoundPriority.Low, false, false);
            }

            // Both counter arguments are the live value, unlike InitCounterData and
            // LoadSerializedValues, which pass the stored counter first.
            _counter.SetData(UserChallengeData.SuccessCounter, UserChallengeData.SuccessCounter, SliderProperty, 1.5f);

            SimpleLogger.Logger.Log<ChallengeLineContext>(string.Format("ReloadActualValues -> " +
                                 "challenge  = {0}, " +
                                 "counter = {1}, " +
                                 "counter criteria = {2}, " +
                                 "changedCounter = {3}, " +
                                 "collected = {4}, " +
                                 "Completed = {5}",
                    UserChallengeData.SmartChallenge.Name,
                    UserChallengeData.SuccessCounter,
                    UserChallengeData.SmartChallenge.SuccessCounterCriteria,
                    ChallengeChanged, 
                    Collected,
                    CanBeCollected));
        }

        /// <summary>
        /// Lazily reads the stored snapshot for this challenge id. A null result is not cached, so
        /// every access re-reads PlayerPrefs until a record exists; a found record stays cached
        /// until UpdatePreviousChallengeInfo replaces it.
        /// </summary>
        private ChallengeInfo PreviousChallengeInfo
        {
            get
            {
                if (_previousChallengeInfo == null)
                    _previousChallengeInfo = _stackContext.ChallengeSerializationHandler.DeserializeChallengeInfoById(UserChallengeData.Id);
                return _previousChallengeInfo;
            }
        }

        /// <summary>
        /// False when there is no stored snapshot; otherwise true only when the live counter has
        /// grown. Example: stored 3 and live 5 gives true, while stored 5 and live 5 gives false.
        /// </summary>
        public bool ChallengeChanged
        {
            get
            {
                if (PreviousChallengeInfo == null)
                    return false;
                return PreviousChallengeInfo.Counter < UserChallengeData.SuccessCounter;
            }
        }

        /// <summary>
        /// Shows the stored snapshot rather than the live data: progress, slider and the three
        /// status flags come from PreviousChallengeInfo, which must exist here. Only the counter
        /// gets both values, stored then live.
        /// </summary>
        public void LoadSerializedValues()
        {
            Description = GetChallengeDisplayName(UserChallengeData);
            _counter.SetData(PreviousChallengeInfo.Counter, UserChallengeData.SuccessCounter, SliderProperty, 1.5f);
            Progress = PreviousChallengeInfo.Counter + "/" + Max;
            Slider = PreviousChallengeInfo.Counter;
            Active = PreviousChallengeInfo.Active;
            CanBeCollected = PreviousChallengeInfo.CanBeCollected;
            Collected = PreviousChallengeInfo.Collected;

            SimpleLogger.Logger.Log<ChallengeLineContext>(string.Format("LoadSerializedValues -> " +
                                 "challenge  = {0}, " +
                                 "current counter = {1}, " +
                                 "next counter = {2}, " +
                                 "counter criteria = {3}, " +
                                 "changedCounter = {4}, " +
                                 "collected = {5}, " +
                                 "Completed = {6}",
                UserChallengeData.SmartChallenge.Name,
                PreviousChallengeInfo.Counter,
                UserChallengeData.SuccessCounter,
                UserChallengeData.SmartChallenge.SuccessCounterCriteria,
                ChallengeChanged,
                Collected,
                CanBeCollected));
        }

        /// <summary>
        /// Forces a fresh read of the stored snapshot and bypasses the lazy cache, so later reads
        /// see a record saved since the last read.
        /// </summary>
        public void UpdatePreviousChallengeInfo()
        {
            _previousChallengeInfo = _stackContext.ChallengeSerializationHandler.DeserializeChallengeInfoById(UserChallengeData.Id);
        }

        /// <summary>
        /// Records which offset animation was last triggered, so OffsetIn and OffsetOut fire their
        /// Animator trigger only on an actual change of state.
        /// </summary>
        public bool InOffset { get; private set; }

        public void OffsetIn()
        {
            if (!InOffset)
            {
                Animator.SetTrigger("challenge.line.offset.in");
                InOffset = true;
            }
        }

        public void OffsetOut()
        {
            if (InOffset)
            {
                Animator.SetTrigger("challenge.line.offset.out");
                InOffset = false;
            }
        }

        /// <summary>
        /// Invoked by Collect before the delayed reward sequence starts; it may be null.
        /// </summary>
        public Action OnCollect;

        /// <summary>
        /// Runs only while the row can be collected and no collection timer exists.
        /// _timerFrameDisposable is assigned here and never set back to null, so each line instance
        /// starts collection at most once, and repeated taps during the 20-frame wait are ignored.
        /// </summary>
        public void Collect()
        {
            if (CanBeCollected && _timerFrameDisposable == null)
            {
                if (OnCollect != null)
                    OnCollect();

                // Index 0, 1 and 2 each register their own analytics UI event; any other index
                // registers none.
                if (Index == 0)
                    FuseboxxManager.Instance.EventHadnler.RegisterUIEvent(UIParameter.Main_Menu, "challenge_1_top");
                else if (Index == 1)
                    FuseboxxManager.Instance.EventHadnler.RegisterUIEvent(UIParameter.Main_Menu, "challenge_2_middle");
                else if (Index == 2)
                    FuseboxxManager.Instance.EventHadnler.RegisterUIEvent(UIParameter.Main_Menu, "challenge_3_bottom");

                // Defers CollectReward by 20 Update frames; the stored subscription is what blocks
                // re-entry above.
                _timerFrameDisposable = Observable
                    .TimerFrame(20, FrameCountType.Update)
                    .Subscribe(_ => CollectReward());
            }
        }

        /// <summary>
        /// Pending frame timer from Collect; CollectReward disposes it but leaves the field
        /// non-null.
        /// </summary>
        System.IDisposable _timerFrameDisposable;

        /// <summary>
        /// Disposes the frame timer first, which releases the one-shot subscription. The reward
        /// icon then moves from RewardPosition toward the header slot for its category, and
        /// FinishCollect runs when the move ends. A category outside 0 to 2 starts no move, so
        /// FinishCollect never runs, though Active is still cleared.
        /// </summary>
        void CollectReward()
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low, false, false);
            _audioManager.PlayUISound(MenuSound.UI.ChallCollect, SoundPriority.High, false, false);
            _timerFrameDisposable.Dispose();

            SimpleLogger.Logger.Log<ChallengeLineContext>(string.Format("CollectReward -> Try collect challenge, id = {0}, RewardCategory = {1}", Id, RewardCategory));

            if (RewardCategory == 0)   // coin
            {
                _easyInOutHandler.MoveFinished.Subscribe(_ => FinishCollect());
                // The third argument scales with the current frame's deltaTime, so its value
                // depends on the frame rate at the moment of collection.
                _easyInOutHandler.Configure(RewardPosition, _header.RewardInfo.CoinPosition, Time.deltaTime * 4f);
                _easyInOutHandler.Start(RewardPositionProperty);
            }

            if (RewardCategory == 1)   // crystal
            {
                _easyInOutHandler.MoveFinished.Subscribe(_ => FinishCollect());
                _easyInOutHandler.Configure(RewardPosition, _header.RewardInfo.CrystalPosition, Time.deltaTime * 4f);
                _easyInOutHandler.Start(RewardPositionProperty);
            }

            if (RewardCategory == 2)   // xp
            {
                _easyInOutHandler.MoveFinished.Subscribe(_ => FinishCollect());
                _easyInOutHandler.Configure(RewardPosition, _header.RewardInfo.UserXpPosition, Time.deltaTime * 4f);
                _easyInOutHandler.Start(RewardPositionProperty);
            }

            // Cleared immediately, not when the move ends.
            Active = false;
        }

        readonly EasyInOutHandler _easyInOutHandler = new EasyInOutHandler();

        /// <summary>
        /// Starts the row's collected animation at once, then sends the collect request. The header
        /// popup trigger chosen here fires only when the server answers with a true result.
        /// </summary>
        private void FinishCollect()
        {
            // Stays empty for a category outside 0 to 2, though FinishCollect is reached only from
            // the three categories that start a move.
            var trigger = string.Empty;

            if (RewardCategory == 0)   // coin
                trigger = "coin.popup";
            if (RewardCategory == 1)   // crystal
                trigger = "crystal.popup";
            if (RewardCategory == 2)   // xp
                trigger = "xp.popup";
            Animator.SetTrigger("challenge.line.collected.in");

            // On success, the analytics count of completed daily challenges grows by one and is
            // stored before the header popup fires; on failure or a missing result, only an error
            // is logged.
            _networkManager.Client.MasterService.SmartChallengeService.CollectChallenge(UserChallengeData).OnReceived +=
                res =>
                {
                    if (res.HasResult && res.Result)
                    {
                        CustomAnalyticsHandler.Instance.Data.CompletedDailyChallengesAmount += 1;
                        CustomAnalyticsHandler.Instance.Store();

                        _header.Animator.SetTrigger(trigger);
                        SimpleLogger.Logger.Log<ChallengeLineContext>("ChallengeLineContext -> FinishCollect, User/Character xp after collect" + _networkManager.Client.User.DbEntity.XP);
                    }
                    else
                        SimpleLogger.Logger.Log<ChallengeLineContext>(SimpleLogger.Logger.Level.Error, "cannot collect challenge " + UserChallengeData.SmartChallenge.Id + " (E4401)");
                };

            // Six Update frames later the flags switch to collected, independently of the server
            // response.
            Observable.TimerFrame(6, FrameCountType.Update).Subscribe(t1 =>
            {
                CanBeCollected = false;
                Collected = true;
            });
        }

        /// <summary>
        /// Builds a snapshot of the live data stamped with the server's UTC day of year. Exactly
        /// one flag is true for the statuses Collected, Completed or New; any other status leaves
        /// all three false.
        /// </summary>
        public ChallengeInfo ToChallengeInfo()
        {
            return new ChallengeInfo
            {
                DayOfYear = _networkManager.Client.ServerUtcNow.DayOfYear,
                ChallengeId = UserChallengeData.Id,
                Counter = UserChallengeData.SuccessCounter,
                Collected = UserChallengeData.Status == UserSmartChallengeStatus.Collected,
                CanBeCollected = UserChallengeData.Status == UserSmartChallengeStatus.Completed,
                Active = UserChallengeData.Status == UserSmartChallengeStatus.New
            };
        }

        /// <summary>
        /// Builds the localized title. The template key is "smart_challenge_" plus the smart
        /// challenge id, and when the challenge has an event argument, the static trigger settings
        /// decide how that argument fills the template's placeholders. int.TryParse writes 0 on
        /// failure, so in the id cases a non-numeric argument is looked up as id 0 and only a
        /// negative number reaches the error log. When an error branch runs, the result is an empty
        /// string.
        /// </summary>
        private string GetChallengeDisplayName(UserSmartChallenge userChallenge)
        {
            var defaultStr = Language.Get("smart_challenge_" + userChallenge.SmartChallenge.Id);
            // Looked up before the empty-argument check, so the challenge id must exist in static
            // data even when no argument is used.
            var fullSettings = _networkManager.Client.StaticData.SmartChallenges[userChallenge.SmartChallenge.Id];
            var arg = userChallenge.EventArgument;
            if (string.IsNullOrEmpty(arg))
                return defaultStr;

            string result = string.Empty;
            switch (fullSettings.Trigger.ArgumentMeaning)
            {
                case EventParameterMeaning.AbilityInfoId:
                    {
                        int abilityId = -1;
                        int.TryParse(arg, out abilityId);
                        if (abilityId >= 0)
                        {
                            var className = _networkManager.Client.StaticData.Abilities[abilityId].DbEntity.Class.Name;
                            var abilityName = _networkManager.Client.StaticData.Abilities[abilityId].DbEntity.Name;
                            // The ability's localization key is the upper-cased class name, an
                            // underscore, and the upper-cased ability name.
                            var localAbilityName = Language.Get(className.ToUpper() + "_" + abilityName.ToUpper());
                            result = string.Format(defaultStr, localAbilityName);
                        } else
                        {
                            Debug.LogError("Cannot parse AbilityInfoId, argument = " + arg);
                        }
                        break;
                    }
                case EventParameterMeaning.ClassId:
                    {
                        int classId = -1;
                        int.TryParse(arg, out classId);
                        if (classId >= 0)
                        {
                            var className = _networkManager.Client.StaticData.Classes[classId].Name;
                            var localClassName = Language.Get(className.ToUpper() + "_FULLNAME");
                            result = string.Format(defaultStr, localClassName);
                        }
                        else
                        {
                            Debug.LogError("Cannot parse ClassId, argument = " + arg);
                        }
                        break;
                    }
                case EventParameterMeaning.ItemInfoId:
                    {
                        int itemInfoId = -1;
                        int.TryParse(arg, out itemInfoId);
                        if (itemInfoId >= 0)
                        {
                            var itemInfo = _networkManager.Client.StaticData.Items[itemInfoId];
                            var ownedItemName = Language.Get(itemInfo.Class.Name.ToUpper() + "_" + itemInfo.Name.ToUpper());
                            var classItemName = Language.Get(itemInfo.Class.Name.ToUpper() + "_FULLNAME");
                            // Fills two placeholders: the item's localized name and its class's
                            // full name.
                            result = string.Format(defaultStr, ownedItemName, classItemName);
                        } else
                        {
                            Debug.LogError("Cannot parse ItemId, argument = " + arg);
                        }
                        break;
                    }
                case EventParameterMeaning.League:
                    {
                        int leagueLevel = -1;
                        int.TryParse(arg, out leagueLevel);
                        // Leagues are numbered from 1, so a failed parse, which yields 0, goes to
                        // the error branch here.
                        if (leagueLevel >= 1)
                        {
                            int leaguesPerStage = _networkManager.Client.StaticData.Leagues / 5; //5 Stages
                            int leaguesAmount = _networkManager.Client.StaticData.Leagues;

                            // Maps the level onto five stages of equal size. Example with 20
                            // leagues: level 7 gives ceil(35 / 20) = 2, leaguesPerStage is 4, and
                            // the stage index passed to IntToStage is 7 - 4 = 3. The league type
                            // then prints as the enum value's own name.
                            int leagueType = (int)Mathf.Ceil(5f * leagueLevel / leaguesAmount);
                            UserLeagueType localLeagueType = (UserLeagueType)leagueType;
                            string localLeagueStage = LeagueInfo.IntToStage(leagueLevel - ((leagueType - 1) * leaguesPerStage));

                            result = string.Format(defaultStr, localLeagueType + " " + localLeagueStage);
                        }
                        else
                        {
                            Debug.LogError("Cannot parse ItemId, argument = " + arg);
                        }
                        break;
                    }
                case EventParameterMeaning.MapNonUniqueName:
                    {
                        // The argument is used as text, not parsed: the map key is MAP_ plus the
                        // upper-cased argument.
                        var mapName = Language.Get("MAP_" + arg.ToUpper());
                        result = string.Format(defaultStr, mapName);
                        break;
                    }
                // Any other argument meaning shows the template unformatted.
                default:
                    result = defaultStr;
                    break;
            }

            return result;
        }

        public int Index { get; set; }

        public int Id { get; private set; }

        /// <summary>
        /// Each bindable value below is a private Property&lt;T&gt; field, exposed both as a
        /// Property for binding and as a plain get/set wrapper over GetValue and SetValue.
        /// </summary>
        readonly Property<bool> _privateActiveProperty = new Property<bool>();

        public Property<bool> ActiveProperty { get { return _privateActiveProperty; } }

        public bool Active
        {
            get { return ActiveProperty.GetValue();  }
            set { ActiveProperty.SetValue(value); }
        }

        readonly Property<bool> _privateCollectedProperty = new Property<bool>();

        public Property<bool> CollectedProperty { get { return _privateCollectedProperty; } }

        public bool Collected
        {
            get { return CollectedProperty.GetValue(); }
            set { CollectedProperty.SetValue(value); }
        }

        readonly Property<bool> _privateCanBeCollectedProperty = new Property<bool>();

        public Property<bool> CanBeCollectedProperty { get { return _privateCanBeCollectedProperty; } }

        public bool CanBeCollected
        {
            get { return CanBeCollectedProperty.GetValue(); }
            set { CanBeCollectedProperty.SetValue(value); }
        }

        readonly Property<string> _privateDescriptionProperty = new Property<string>();

        public Property<string> DescriptionProperty { get { return _privateDescriptionProperty; } }

        public string Description
        {
            get { return DescriptionProperty.GetValue(); }
            set { DescriptionProperty.SetValue(value); }
        }

        readonly Property<string> _privateProgressProperty = new Property<string>();

        public Property<string> ProgressProperty { get { return _privateProgressProperty; } }

        public string Progress
        {
            get { return ProgressProperty.GetValue(); }
            set { ProgressProperty.SetValue(value); }
        }

        readonly Property<int> _privateValueProperty = new Property<int>();

        public Property<int> ValueProperty { get { return _privateValueProperty; } }

        public int Value
        {
            get { return ValueProperty.GetValue(); }
            set { ValueProperty.SetValue(value); }
        }

        /// <summary>
        /// Slider holds the raw success count rather than a fraction of Max.
        /// </summary>
        readonly Property<float> _privateSliderProperty = new Property<float>();

        public Property<float> SliderProperty { get { return _privateSliderProperty; } }

        public float Slider
        {
            get { return SliderProperty.GetValue(); }
            set { SliderProperty.SetValue(value); }
        }

        readonly Property<float> _privateSliderBlurAplphaProperty = new Property<float>();

        public Property<float> SliderBlurAplphaProperty { get { return _privateSliderBlurAplphaProperty; } }

        public float SliderBlurAplpha
        {
            get { return SliderBlurAplphaProperty.GetValue(); }
            set { SliderBlurAplphaProperty.SetValue(value); }
        }

        readonly Property<float> _privateMaxProperty = new Property<float>();

        public Property<float> MaxProperty { get { return _privateMaxProperty; } }

        public float Max
        {
            get { return MaxProperty.GetValue(); }
            set { MaxProperty.SetValue(value); }
        }

        public string Name { get; set; }

        readonly Property<string> _privateRewardSpriteProperty = new Property<string>();

        public Property<string> RewardSpriteProperty { get { return _privateRewardSpriteProperty; } }

        public string RewardSprite
        {
            get { return RewardSpriteProperty.GetValue(); }
            set { RewardSpriteProperty.SetValue(value); }
        }

        readonly Property<int> _privateRewardValueProperty = new Property<int>();

        public Property<int> RewardValueProperty { get { return _privateRewardValueProperty; } }

        public int RewardValue
        {
            get { return RewardValueProperty.GetValue(); }
            set { RewardValueProperty.SetValue(value); }
        }

        readonly Property<int> _privateRewardCategoryProperty = new Property<int>();

        public Property<int> RewardCategoryProperty { get { return _privateRewardCategoryProperty; } }

        public int RewardCategory
        {
            get { return RewardCategoryProperty.GetValue(); }
            set { RewardCategoryProperty.SetValue(value); }
        }

        /// <summary>
        /// Start point of the reward move; CollectReward hands this property to the easing handler.
        /// </summary>
        readonly Property<Vector3> _privateRewardPositionProperty = new Property<Vector3>();

        public Property<Vector3> RewardPositionProperty { get { return _privateRewardPositionProperty; } }

        public Vector3 RewardPosition
        {
            get { return RewardPositionProperty.GetValue(); }
            set { RewardPositionProperty.SetValue(value); }
        }

        readonly Property<Animator> _privateAnimatorProperty = new Property<Animator>();

        public Property<Animator> AnimatorProperty { get { return _privateAnimatorProperty; } }

        public Animator Animator
        {
            get { return AnimatorProperty.GetValue(); }
            set { AnimatorProperty.SetValue(value); }
        }

        readonly Property<bool> _privateVisibleProperty = new Property<bool>();

        public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }

        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }

        readonly Property<float> _privateAlphaProperty = new Property<float>();

        public Property<float> AlphaProperty { get { return _privateAlphaProperty; } }

        public float Alpha
        {
            get { return AlphaProperty.GetValue(); }
            set { AlphaProperty.SetValue(value); }
        }

        /// <summary>
        /// Receives counter values from InitCounterData, ReloadActualValues and
        /// LoadSerializedValues, and is exposed read-only through Counter.
        /// </summary>
        private readonly ChallengeCounter _counter = new ChallengeCounter();
        /// <summary>
        /// Cache behind PreviousChallengeInfo; it stays null until a stored record is found.
        /// </summary>
        ChallengeInfo _previousChallengeInfo;

        private List<ChallengeFinishLineInStateMachine> _finishAttackStateMachines = new List<ChallengeFinishLineInStateMachine>();
    }
}
