/*
 * Binding context for the level-up specs panel. Each value lives in an EZData Property that UI
 * bindings observe, and it is exposed both as that Property and as a plain get/set wrapper. The
 * Visible and VisibleReward setters keep the matching VFX flags in step, and hiding the panel also
 * hides the reward. ShowSpecs fills in the old and new level and shows the panel, and
 * SetCameraPosition moves the hero camera.
 */
using EZData;
using JetBrains.Annotations;
using Ninject;
using UnityEngine;

namespace UI.Menu.Score.Successors
{
    public class CharacterSpecsPanel : Context
    {
        #region Fields

        /// <summary>
        /// These are backing stores; each one is exposed through a matching XProperty getter for
        /// bindings.
        /// </summary>
        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
        private readonly Property<bool> _privateVisibleRewardProperty = new Property<bool>();
        private readonly Property<Camera> _privateHeroCameraProperty = new Property<Camera>();
        /// <summary>
        /// The stock sits in a VariableContext, so bindings beneath it follow when CurrentStock is
        /// replaced.
        /// </summary>
        public readonly VariableContext<StockContext> StockEzVariableContext = new VariableContext<StockContext>(null);
        private readonly Property<int> _privateLevelProperty = new Property<int>();
        private readonly Property<int> _privatePreviousLevelProperty = new Property<int>();
        private readonly Property<int> _privateRewardProperty = new Property<int>();
        private readonly Property<string> _privateTitleProperty = new Property<string>();
        private readonly Property<bool> _privateProgressBarsVisibleProperty = new Property<bool>();
        private readonly Property<bool> _privateVfxLevelUpEnabledProperty = new Property<bool>();
        private readonly Property<bool> _privateVfxRewardEnabledProperty = new Property<bool>();

        #endregion

        /// <summary>
        /// Reward must be set beforehand for the reward to appear. With Reward 0 the reward area
        /// stays hidden; with 100 it is shown.
        /// </summary>
        public void ShowSpecs(int oldLevel, int newLevel)
        {
            PreviousLevel = oldLevel;
            Level = newLevel;
            Visible = true;
            VisibleReward = Reward > 0;
        }

        /// <summary>
        /// HeroCamera must be assigned before this is called. The position is local to the camera's
        /// parent transform.
        /// </summary>
        public void SetCameraPosition(Vector3 newLocalPosition)
        {
            HeroCamera.transform.localPosition = newLocalPosition;
        }

        #region public attributes

        public Property<bool> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }

        // ReSharper disable once InconsistentNaming
        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            // Showing the panel turns the level-up VFX on but leaves the reward as it is. Hiding
            // it turns the level-up VFX off and also hides the reward, which switches the reward
            // VFX off as well.
            set
            {
                VisibleProperty.SetValue(value);
                VfxLevelUpEnabled = value;
                if (!value)
                {
                    VisibleReward = value;
                }
            }
        }
        public Property<bool> VisibleRewardProperty
        {
            get { return _privateVisibleRewardProperty; }
        }

        // ReSharper disable once InconsistentNaming
        public bool VisibleReward
        {
            get { return VisibleRewardProperty.GetValue(); }
            // The reward VFX flag always follows reward visibility.
            set
            {
                VisibleRewardProperty.SetValue(value);
                VfxRewardEnabled = value;
            }
        }

        public Property<Camera> HeroCameraProperty
        {
            get { return _privateHeroCameraProperty; }
        }

        /// <summary>
        /// The controllers switch this camera on and off, and SetCameraPosition moves it for each
        /// class.
        /// </summary>
        public Camera HeroCamera
        {
            get { return HeroCameraProperty.GetValue(); }
            set { HeroCameraProperty.SetValue(value); }
        }

        /// <summary>
        /// This is injected, so the spec contexts that the handlers write to belong to the
        /// StockContext the container supplies.
        /// </summary>
        [Inject]
        public StockContext CurrentStock
        {
            get { return StockEzVariableContext.Value; }
            set { StockEzVariableContext.Value = value; }
        }

        public Property<int> LevelProperty
        {
            get { return _privateLevelProperty; }
        }

        // ReSharper disable once InconsistentNaming
        public int Level
        {
            // Level holds the new level and PreviousLevel the old one; ShowSpecs sets both.
            get { return LevelProperty.GetValue(); }
            set { LevelProperty.SetValue(value); }
        }

        public Property<int> PreviousLevelProperty
        {
            get { return _privatePreviousLevelProperty; }
        }

        // ReSharper disable once InconsistentNaming
        public int PreviousLevel
        {
            get { return PreviousLevelProperty.GetValue(); }
            set { PreviousLevelProperty.SetValue(value); }
        }

        public Property<int> RewardProperty
        {
            get { return _privateRewardProperty; }
        }

        // ReSharper disable once InconsistentNaming
        public int Reward
        {
            // Gold shown on the panel. CharacterLevelUpController sets it from the per-level gold
            // value before calling ShowSpecs.
            get { return RewardProperty.GetValue(); }
            set { RewardProperty.SetValue(value); }
        }

        public Property<string> TitleProperty
        {
            get { return _privateTitleProperty; }
        }

        // ReSharper disable once InconsistentNaming
        public string Title
        {
            // CharacterLevelUpController sets the title text before showing the specs.
            get { return TitleProperty.GetValue(); }
            set { TitleProperty.SetValue(value); }
        }
        public Property<bool> ProgressBarsVisibleProperty
        {
            get { return _privateProgressBarsVisibleProperty; }
        }

        // ReSharper disable once InconsistentNaming
        public bool ProgressBarsVisible
        {
            get { return ProgressBarsVisibleProperty.GetValue(); }
            set { ProgressBarsVisibleProperty.SetValue(value); }
        }
        /// <summary>
        /// This is driven by the Visible setter rather than assigned directly by the controllers.
        /// </summary>
        public Property<bool> VfxLevelUpEnabledProperty
        {
            get { return _privateVfxLevelUpEnabledProperty; }
        }

        // ReSharper disable once InconsistentNaming
        public bool VfxLevelUpEnabled
        {
            get { return VfxLevelUpEnabledProperty.GetValue(); }
            set { VfxLevelUpEnabledProperty.SetValue(value); }
        }
        /// <summary>
        /// This is driven by the VisibleReward setter, so it is on exactly while the reward is
        /// visible.
        /// </summary>
        public Property<bool> VfxRewardEnabledProperty
        {
            get { return _privateVfxRewardEnabledProperty; }
        }

        // ReSharper disable once InconsistentNaming
        public bool VfxRewardEnabled
        {
            get { return VfxRewardEnabledProperty.GetValue(); }
            set { VfxRewardEnabledProperty.SetValue(value); }
        }

        #endregion
    }
}
