using System.ComponentModel;
using EZData;
using QuaneRel;
using QuaneRel.Client.Challenges;
using QuaneRel.Common;
using QuaneRel.Utils;
using SimpleLogger;

namespace UI.Menu.DailyChallenges
{
    /// <summary>
    /// Per-card view model for one challenge in the obsolete daily list. It also acts as its own
    /// IRewardView, so the parser and the collect popup read the reward straight from Info.
    /// </summary>
    [System.Obsolete("Use ChallengeLineContext instead")]
    public class ChallengeContext : Context, IRewardView
    {
        #region Fields

        /// <summary>
        /// A challenge is complete after three counter steps. Float keeps the slider division from
        /// truncating: a counter of 2 gives 0.666…, not 0.
        /// </summary>
        private const float MAX_STAGE = 3f;
        public UserChallengeData Info;
        private readonly DailyChallengeContext _ChallengePopup;
        private readonly RewardParser _parser;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Order matters. The parser fills RewardSprite and RewardValue first, and GetRewardTexture
        /// reads both, so it must run after Parse.
        /// </summary>
        public ChallengeContext(UserChallengeData challengeData, DailyChallengeContext challengePopup,
            RewardParser parser)
        {
            _ChallengePopup = challengePopup;
            _parser = parser;

            Info = challengeData;
            // Id is copied once from the data. ChallengeUpdated and CollectChallenge later match
            // cards by comparing this value with incoming UserChallenge.Id.
            Id = Info.UserChallenge.Id;

            _parser.Parse(this);
            ReloadValues(challengeData);
            GetRewardTexture();

            // The description comes from the static settings entity, not from the per-user record,
            // so ReloadValues never changes it.
            Description = Info.ChallengeSettings.DbEntity.Name;
        }

        #endregion Constructors

        #region Properties

        private readonly Property<int> _privateIdProperty = new Property<int>();

        private readonly Property<bool> _privateCollectVisibleProperty = new Property<bool>();

        private readonly Property<string> _privateDescriptionProperty = new Property<string>();

        private readonly Property<string> _privateTitleProperty = new Property<string>();

        private readonly Property<float> _privateSliderValueProperty = new Property<float>();

        private readonly Property<int> _privateSliderCurrProperty = new Property<int>();

        private readonly Property<int> _privateSliderMaxProperty = new Property<int>();

        private readonly Property<string> _privateRewardSpriteProperty = new Property<string>();

        private readonly Property<string> _privateRewardIconProperty = new Property<string>();

        private readonly Property<int> _privateRewardValueProperty = new Property<int>();

        private readonly Property<string> _privateCurrencySpriteProperty = new Property<string>();

        private readonly Property<bool> _privateCurrencyVisibleProperty = new Property<bool>();
        #endregion

    #region IRewardView Members
    /// <summary>
    /// The setter ignores its value. The name is fixed for every challenge card.
    /// </summary>
    public string Name
    {
        get { return "Challenge Reward"; }
        set { }
    }

    /// <summary>
    /// A zero or negative coin amount is reported as null. Callers test for null, not zero, to
    /// decide whether to show a coin line.
    /// </summary>
    public int? Coins
    {
        get
        {
            if (Info.UserChallenge.Challenge.Reward.Coins > 0)
                return Info.UserChallenge.Challenge.Reward.Coins;
            return null;
        }
    }

    /// <summary>
    /// Crystals come from the reward's Gold field. A value of 0 or below gives null, the same as
    /// for coins.
    /// </summary>
    public int? Crystals
    {
        get
        {
            if (Info.UserChallenge.Challenge.Reward.Gold > 0)
                return Info.UserChallenge.Challenge.Reward.Gold;
            return null;
        }
    }

    public QuaneRel.Db.Model.Entities.Static.Reward Reward
    {
        get { return Info.UserChallenge.Challenge.Reward; }
    }

    /// <summary>
    /// Always null, so CollectChallenge always takes its generic Reward branch for these cards.
    /// </summary>
    public string Chest
    {
        get { return null; }
    }

    #endregion
        
        /// <summary>
        /// Builds the icon name from a two-letter prefix plus a size digit. Gold sprites get one
        /// prefix; every other sprite gets the other. The digit depends on RewardValue: 5 gives
        /// "3", 30 gives "2", 75 gives "1", 200 gives "4", 700 gives "5", and 1000 or more gives
        /// "6". The digits are not in ascending order, so keep the mapping as written.
        /// </summary>
        private void GetRewardTexture()
        {
            string iconName = string.Empty;

            // RewardSprite must already be set by the parser. A null value here throws.
            if (RewardSprite.Contains("gold"))
                iconName = "cnp";
            else
                iconName = "clp";

            if (RewardValue < 10)
                iconName += "3";
            else if (RewardValue < 50)
                iconName += "2";
            else if (RewardValue < 100)
                iconName += "1";
            else if (RewardValue < 500)
                iconName += "4";
            else if (RewardValue < 1000)
                iconName += "5";
            else
                iconName += "6";

            RewardIcon = iconName;
        }

        /// <summary>
        /// Re-reads the progress fields from fresh data. It is called at construction and on every
        /// server update, and it replaces Info, so reward getters see the latest record.
        /// </summary>
        public void ReloadValues(UserChallengeData challengeData)
        {
            Info = challengeData;
            // Counter 0..3 maps to a slider value of 0..1. A counter above 3 gives a value above
            // 1.
            SliderValue = Info.UserChallenge.Counter/MAX_STAGE;
            CollectVisible = Info.CanBeCollected;
            SliderCurr = Info.UserChallenge.Counter;
            // Kept equal to MAX_STAGE so the "curr / max" label matches the slider fill.
            SliderMax = 3;
            Logger.Log("Counter = " + Info.UserChallenge.Counter);
        }

        #region Methods
        #region RewardView Methods

        /// <summary>
        /// Hands collection to the owning list. The card is removed from the list only after the
        /// server confirms.
        /// </summary>
        public void Collect()
        {
            _ChallengePopup.CollectChallenge(this);
            Logger.Log();
        }

        #endregion

        #endregion

        #region Public Properties
        #region Id

        /// <summary>
        /// Gets the IdProperty of the object
        /// </summary>
        public Property<int> IdProperty
        {
            get { return _privateIdProperty; }
        }

        /// <summary>
        /// Gets or sets the Id of the object
        /// </summary>
        public int Id
        {
            get { return IdProperty.GetValue(); }
            set { IdProperty.SetValue(value); }
        }

        #endregion

        #region CollectVisible

        /// <summary>
        /// Gets the CollectVisibleProperty of the object
        /// </summary>
        public Property<bool> CollectVisibleProperty
        {
            get { return _privateCollectVisibleProperty; }
        }

        /// <summary>
        /// Gets or sets the CollectVisible of the object
        /// </summary>
        public bool CollectVisible
        {
            get { return CollectVisibleProperty.GetValue(); }
            set { CollectVisibleProperty.SetValue(value); }
        }

        #endregion

        #region Description

        /// <summary>
        /// Gets the DescriptionProperty of the object
        /// </summary>
        public Property<string> DescriptionProperty
        {
            get { return _privateDescriptionProperty; }
        }

        /// <summary>
        /// Gets or sets the Description of the object
        /// </summary>
        public string Description
        {
            get { return DescriptionProperty.GetValue(); }
            set { DescriptionProperty.SetValue(value); }
        }

        #endregion

        #region Title

        /// <summary>
        /// Gets the TitleProperty of the object
        /// </summary>
        public Property<string> TitleProperty
        {
            get { return _privateTitleProperty; }
        }

        /// <summary>
        /// Gets or sets the Title of the object
        /// </summary>
        public string Title
        {
            get { return TitleProperty.GetValue(); }
            set { TitleProperty.SetValue(value); }
        }

        #endregion

        #region SliderValue

        /// <summary>
        /// Gets the SliderValueProperty of the object
        /// </summary>
        public Property<float> SliderValueProperty
        {
            get { return _privateSliderValueProperty; }
        }

        /// <summary>
        /// Gets or sets the SliderValue of the object
        /// </summary>
        public float SliderValue
        {
            get { return SliderValueProperty.GetValue(); }
            set { SliderValueProperty.SetValue(value); }
        }

        #endregion

        #region SliderCurr

        /// <summary>
        /// Gets the SliderCurrProperty of the object
        /// </summary>
        public Property<int> SliderCurrProperty
        {
            get { return _privateSliderCurrProperty; }
        }

        /// <summary>
        /// Gets or sets the SliderCurr of the object
        /// </summary>
        public int SliderCurr
        {
            get { return SliderCurrProperty.GetValue(); }
            set { SliderCurrProperty.SetValue(value); }
        }

        #endregion

        #region SliderMax

        /// <summary>
        /// Gets the SliderMaxProperty of the object
        /// </summary>
        public Property<int> SliderMaxProperty
        {
            get { return _privateSliderMaxProperty; }
        }

        /// <summary>
        /// Gets or sets the SliderMax of the object
        /// </summary>
        public int SliderMax
        {
            get { return SliderMaxProperty.GetValue(); }
            set { SliderMaxProperty.SetValue(value); }
        }

        #endregion

        #region RewardSprite

        /// <summary>
        /// Gets the RewardSpriteProperty of the object
        /// </summary>
        public Property<string> RewardSpriteProperty
        {
            get { return _privateRewardSpriteProperty; }
        }

        /// <summary>
        /// Gets or sets the RewardSprite of the object
        /// </summary>
        public string RewardSprite
        {
            get { return RewardSpriteProperty.GetValue(); }
            set { RewardSpriteProperty.SetValue(value); }
        }

        #endregion

        #region RewardIcon

        /// <summary>
        /// Gets the RewardIconProperty of the object
        /// </summary>
        public Property<string> RewardIconProperty
        {
            get { return _privateRewardIconProperty; }
        }

        /// <summary>
        /// Gets or sets the RewardIcon of the object
        /// </summary>
        public string RewardIcon
        {
            get { return RewardIconProperty.GetValue(); }
            set { RewardIconProperty.SetValue(value); }
        }

        #endregion

        #region RewardValue

        /// <summary>
        /// Gets the RewardValueProperty of the object
        /// </summary>
        public Property<int> RewardValueProperty
        {
            get { return _privateRewardValueProperty; }
        }

        /// <summary>
        /// Gets or sets the RewardValue of the object
        /// </summary>
        public int RewardValue
        {
            get { return RewardValueProperty.GetValue(); }
            set { RewardValueProperty.SetValue(value); }
        }

        #endregion

        #region CurrencySprite

        /// <summary>
        /// Gets the CurrencySpriteProperty of the object
        /// </summary>
        public Property<string> CurrencySpriteProperty
        {
            get { return _privateCurrencySpriteProperty; }
        }

        /// <summary>
        /// Gets or sets the CurrencySprite of the object
        /// </summary>
        public string CurrencySprite
        {
            get { return CurrencySpriteProperty.GetValue(); }
            set { CurrencySpriteProperty.SetValue(value); }
        }

        #endregion

        #region CurrencyVisible

        /// <summary>
        /// Gets the CurrencyVisibleProperty of the object
        /// </summary>
        public Property<bool> CurrencyVisibleProperty
        {
            get { return _privateCurrencyVisibleProperty; }
        }

        /// <summary>
        /// Gets or sets the CurrencyVisible of the object
        /// </summary>
        public bool CurrencyVisible
        {
            get { return CurrencyVisibleProperty.GetValue(); }
            set { CurrencyVisibleProperty.SetValue(value); }
        }

        #endregion
        #endregion
    }
}
