/*
 * Fills the bindable fields of the end-of-match popup and reports its outcome through global
 * messages. Configure derives victory, defeat or draw, plus the rating text, from the match
 * results. Show then sets the coin amounts and the chest type and makes the popup visible, and
 * Collect or Close hides it. Collect posts a collect message only when Show received a real chest,
 * and both paths end by posting the close message.
 */
namespace QuaneRel.Chests
{
    using EZData;

    using Db.Model.Entities;

    using UnityEngine;

    using UnityClient.Messaging;
    using UnityClient.UI;

    public class VictoryChestPopup : Context, IVisibleProperty
    {
        private const string VICTORY_TEXT_KEY = "MATCH_RESULT_VICTORY";
        private const string DEFEAT_TEXT_KEY = "MATCH_RESULT_DEFEAT";
        private const string DRAW_TEXT_KEY = "MATCH_RESULT_DRAW";

        private const string SHEET_TITLE = "localization";

        /// <summary>
        /// Values start at 1 and are copied as ints into MatchRewardType: Victory is 1, Defeat 2
        /// and Draw 3.
        /// </summary>
        public enum MatchResultType
        {
            Victory = 1,
            Defeat,
            Draw
        }

        private readonly UnityClient.INetworkManager _networkManager;
        private readonly QuaneRel.UserInfo.IGameCurrency _gameCurrency;
        private readonly ChestManager _chestManager;

        /// <summary>
        /// Null when Show received no chest. Collect uses it to decide whether to post the collect
        /// message and then clears it.
        /// </summary>
        private QuaneRel.Db.Model.Entities.UserChest _victoryChest;

        public VictoryChestPopup(UnityClient.INetworkManager networkManager, QuaneRel.UserInfo.IGameCurrency gameCurrency, ChestManager chestManager)
        {
            _networkManager = networkManager;
            _gameCurrency = gameCurrency;
            _chestManager = chestManager;
        }

        #region properties

        /// <summary>
        /// EZData bindable coin reward; the property pairs below follow the same pattern.
        /// </summary>
        private readonly EZData.Property<int> _privateCoinsRewardProperty = new EZData.Property<int>();

        public EZData.Property<int> CoinsRewardProperty
        {
            get
            {
                return this._privateCoinsRewardProperty;
            }
        }

        public int CoinsReward
        {
            get
            {
                return this.CoinsRewardProperty.GetValue();
            }

            set
            {
                this.CoinsRewardProperty.SetValue(value, false);
            }
        }

        /// <summary>
        /// Soft currency amount before the reward was added, derived in Show.
        /// </summary>
        private readonly EZData.Property<int> _privateCoinsAmountBeforeRewardProperty = new EZData.Property<int>();

        public EZData.Property<int> CoinsAmountBeforeRewardProperty
        {
            get
            {
                return this._privateCoinsAmountBeforeRewardProperty;
            }
        }

        public int CoinsAmountBeforeReward
        {
            get
            {
                return this.CoinsAmountBeforeRewardProperty.GetValue();
            }

            set
            {
                this.CoinsAmountBeforeRewardProperty.SetValue(value, false);
            }
        }

        /// <summary>
        /// True only when Show received a real chest.
        /// </summary>
        private readonly EZData.Property<bool> _privateHasFreeSlotProperty = new EZData.Property<bool>();

        public EZData.Property<bool> HasFreeSlotProperty
        {
            get
            {
                return this._privateHasFreeSlotProperty;
            }
        }

        public bool HasFreeSlot
        {
            get
            {
                return this.HasFreeSlotProperty.GetValue();
            }

            set
            {
                this.HasFreeSlotProperty.SetValue(value, false);
            }
        }

        private readonly EZData.Property<UnityEngine.Sprite> _privateChestIconProperty = new EZData.Property<UnityEngine.Sprite>();

        public EZData.Property<UnityEngine.Sprite> ChestIconProperty
        {
            get
            {
                return this._privateChestIconProperty;
            }
        }

        public UnityEngine.Sprite ChestIcon
        {
            get
            {
                return this.ChestIconProperty.GetValue();
            }

            set
            {
                this.ChestIconProperty.SetValue(value, false);
            }
        }

        private readonly EZData.Property<bool> _privateVisibleProperty = new EZData.Property<bool>();

        public EZData.Property<bool> VisibleProperty
        {
            get
            {
                return this._privateVisibleProperty;
            }
        }

        public bool Visible
        {
            get
            {
                return this.VisibleProperty.GetValue();
            }

            set
            {
                this.VisibleProperty.SetValue(value, false);
            }
        }

        /// <summary>
        /// Id of the displayed chest's type, taken from either the real chest or a fake bonus
        /// chest.
        /// </summary>
        private readonly EZData.Property<int> _privateChestTypeProperty = new EZData.Property<int>();

        public EZData.Property<int> ChestTypeProperty
        {
            get
            {
                return this._privateChestTypeProperty;
            }
        }

        public int ChestType
        {
            get
            {
                return this.ChestTypeProperty.GetValue();
            }

            set
            {
                this.ChestTypeProperty.SetValue(value, false);
            }
        }

        private readonly EZData.Property<int> _privateMatchRewardTypeProperty = new EZData.Property<int>();

        public EZData.Property<int> MatchRewardTypeProperty
        {
            get
            {
                return this._privateMatchRewardTypeProperty;
            }
        }

        public int MatchRewardType
        {
            get
            {
                return this.MatchRewardTypeProperty.GetValue();
            }

            set
            {
                this.MatchRewardTypeProperty.SetValue(value, false);
            }
        }

        /// <summary>
        /// Signed text of the rating change, built by PrepareRaitingScore.
        /// </summary>
        private readonly EZData.Property<string> _privateRaitingScoreProperty = new EZData.Property<string>();

        public EZData.Property<string> RaitingScoreProperty
        {
            get
            {
                return this._privateRaitingScoreProperty;
            }
        }

        public string RaitingScore
        {
            get
            {
                return this.RaitingScoreProperty.GetValue();
            }

            set
            {
                this.RaitingScoreProperty.SetValue(value, false);
            }
        }

        private readonly EZData.Property<string> _privateMatchResultTextProperty = new EZData.Property<string>();

        public EZData.Property<string> MatchResultTextProperty
        {
            get
            {
                return this._privateMatchResultTextProperty;
            }
        }

        public string MatchResultText
        {
            get
            {
                return this.MatchResultTextProperty.GetValue();
            }

            set
            {
                this.MatchResultTextProperty.SetValue(value, false);
            }
        }

        private readonly EZData.Property<UnityEngine.Texture2D> _privateBackgroundProperty = new EZData.Property<UnityEngine.Texture2D>();

        public EZData.Property<UnityEngine.Texture2D> BackgroundProperty
        {
            get
            {
                return this._privateBackgroundProperty;
            }
        }

        public UnityEngine.Texture2D Background
        {
            get
            {
                return this.BackgroundProperty.GetValue();
            }

            set
            {
                this.BackgroundProperty.SetValue(value, false);
            }
        }

        #endregion //properties

        /// <summary>
        /// Equal team scores are checked first, so a draw wins over any winner value; otherwise it
        /// is a defeat when the winning team differs from the player's team. Examples: 2–2 gives
        /// Draw, and 3–1 with WinnerTeam ≠ MyStats.Team gives Defeat. All other cases stay Victory.
        /// </summary>
        public void Configure(MatchResults matchResult)
        {
            MatchResultType matchResultType = MatchResultType.Victory;
            if (matchResult.Team1Score == matchResult.Team2Score)
            {
                matchResultType = MatchResultType.Draw;
            }
            else if (matchResult.WinnerTeam != matchResult.MyStats.Team)
            {
                matchResultType = MatchResultType.Defeat;
            }

            int scoreDelta = matchResult.MyStats.RatingDelta;

            this.ConfigurePopup(matchResultType);
            this.PrepareRaitingScore(scoreDelta);
        }

        /// <summary>
        /// A null chest means no free slot: HasFreeSlot is false and a fake bonus chest supplies
        /// only the displayed type. _victoryChest stays null in that case, so Collect posts no
        /// collect message.
        /// </summary>
        public void Show(int coinsGained, UserChest victoryChest)
        {
            this._victoryChest = victoryChest;

            this.HasFreeSlot = victoryChest != null;

            this.CoinsReward = coinsGained;
            // Assumes the soft currency already includes the reward. For example, 500 soft with 50
            // gained gives a before-reward amount of 450.
            this.CoinsAmountBeforeReward = this._gameCurrency.Soft.Value - this.CoinsReward;

            if (this.HasFreeSlot)
            {
                this.ChestType = victoryChest.ChestType.Id;
            }
            else //No free slot - show fake chest
            {
                victoryChest = _networkManager.Client.MasterService.ChestsService.MakeFakeChest(QuaneRel.Common.ChestSlotType.Bonus, false);
                this.ChestType = victoryChest.ChestType.Id;
            }

            this.Visible = true;
            SimpleLogger.Logger.Log<VictoryChestPopup>("Show -> CoinsGained = " + coinsGained + ", HasFreeSlot (Chest gained) = " + HasFreeSlot);
        }

        /// <summary>
        /// Posts VictoryChestCollectMessage only for a real chest, then clears the chest so a
        /// second Collect posts nothing, and closes the popup.
        /// </summary>
        public void Collect()
        {
            SimpleLogger.Logger.Log<VictoryChestPopup>("Collect, Chest gained = " + HasFreeSlot);

            if (_victoryChest != null)
            {
                MessageBus.Global.Post(this, new VictoryChestCollectMessage());
            }

            _victoryChest = null;

            Close();
        }

        /// <summary>
        /// Hides the popup and always posts the close message, including when reached from Collect.
        /// </summary>
        public void Close()
        {
            Visible = false;

            MessageBus.Global.Post(this, new VictoryChestCloseMessage());
        }

        private void ConfigurePopup(MatchResultType matchResultType)
        {
            PrepareMatchRewardType(matchResultType);
            PrepareBackground();
            PrepareMatchResultText(matchResultType);
        }

        /// <summary>
        /// Loads the splash image by the selected character's class name, so a character must be
        /// selected.
        /// </summary>
        private void PrepareBackground()
        {
            QuaneRel.Db.Model.Entities.Character character = this._networkManager.Client.User.DbEntity.SelectedCharacter;

            this.Background = QuaneRel.Utils.TextureLoader.LoadMatchRewardSplash(character.PublicInfo.Class.Name);
        }

        /// <summary>
        /// Each result type maps to its key in the 'localization' sheet; any other value leaves
        /// MatchResultText unchanged.
        /// </summary>
        private void PrepareMatchResultText(MatchResultType matchResultType)
        {
            switch (matchResultType)
            {
                case MatchResultType.Victory:
                    MatchResultText = Language.Get(VICTORY_TEXT_KEY, SHEET_TITLE);
                    break;

                case MatchResultType.Defeat:
                    MatchResultText = Language.Get(DEFEAT_TEXT_KEY, SHEET_TITLE);
                    break;

                case MatchResultType.Draw:
                    MatchResultText = Language.Get(DRAW_TEXT_KEY, SHEET_TITLE);
                    break;
            }
        }

        private void PrepareMatchRewardType(MatchResultType matchResultType)
        {
            MatchRewardType = (int)matchResultType;
        }

        /// <summary>
        /// Positive deltas get a '+ ' prefix, while zero and negative deltas get none; the minus
        /// sign comes from the number itself. Examples: 15 gives '+ 15', 0 gives '0', and -7 gives
        /// '-7'.
        /// </summary>
        private void PrepareRaitingScore(int scoreDelta)
        {
            string score = scoreDelta == 0 ? string.Empty : scoreDelta <= 0 ? string.Empty : "+ ";

            this.RaitingScore = string.Format("{0}{1}", score, scoreDelta);
        }
    }
}
