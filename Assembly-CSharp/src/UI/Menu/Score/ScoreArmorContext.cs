/*
 * Holds the bindable values for one armor entry on the score screen: a title, a pair of icon
 * strings, current and maximum upgrade stage, and stage progress. Each value lives in its own
 * readonly Property<T>. That property is exposed both as the property object, for binding, and as
 * a plain typed accessor that reads and writes through it.
 */
using System.Collections.Generic;
using EZData;

namespace UI.Menu.Score
{
    public class ScoreArmorContext : Context
    {
        /// <summary>
        /// Readonly so the Property instance never changes, and anything holding TitleProperty
        /// keeps seeing later values.
        /// </summary>
        private readonly Property<string> _privateTitleProperty = new Property<string>();
        public Property<string> TitleProperty
        {
            get { return _privateTitleProperty; }
        }

        public string Title
        {
            get { return TitleProperty.GetValue(); }
            // Writes go through the Property rather than a backing field. Every setter in this
            // class passes false as the second argument.
            set { TitleProperty.SetValue(value, false); }
        }
        private readonly Property<KeyValuePair<string, string>> _privateIconProperty = new Property<KeyValuePair<string, string>>();
        public Property<KeyValuePair<string, string>> IconProperty
        {
            get { return _privateIconProperty; }
        }

        public KeyValuePair<string, string> Icon
        {
            get { return IconProperty.GetValue(); }
            set { IconProperty.SetValue(value, false); }
        }
        private readonly Property<int> _privateCurrentUpgradeStageProperty = new Property<int>();
        public Property<int> CurrentUpgradeStageProperty
        {
            get { return _privateCurrentUpgradeStageProperty; }
        }

        public int CurrentUpgradeStage
        {
            get { return CurrentUpgradeStageProperty.GetValue(); }
            set { CurrentUpgradeStageProperty.SetValue(value, false); }
        }
        /// <summary>
        /// Kept separately from CurrentUpgradeStage. Nothing here checks that the current stage
        /// stays within the maximum.
        /// </summary>
        private readonly Property<int> _privateMaxUpgradeStageProperty = new Property<int>();
        public Property<int> MaxUpgradeStageProperty
        {
            get { return _privateMaxUpgradeStageProperty; }
        }

        public int MaxUpgradeStage
        {
            get { return MaxUpgradeStageProperty.GetValue(); }
            set { MaxUpgradeStageProperty.SetValue(value, false); }
        }
        /// <summary>
        /// A float with no range enforced here. Callers decide its scale.
        /// </summary>
        private readonly Property<float> _privateStageProgressProperty = new Property<float>();
        public Property<float> StageProgressProperty
        {
            get { return _privateStageProgressProperty; }
        }

        public float StageProgress
        {
            get { return StageProgressProperty.GetValue(); }
            set { StageProgressProperty.SetValue(value, false); }
        }
    }
}
