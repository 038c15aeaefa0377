/*
 * Bindable stats for one player on the battle results screen: nickname, level, kills, deaths and a
 * class icon string. Each value pairs a readonly EZData Property with a plain property that reads
 * and writes through it. Because the Property objects are created once and never replaced, views
 * bound to NicknameProperty and the others stay attached while the values change.
 */
using EZData;

namespace UI.Match.BattleResults
{
    public class CommonPlayerStatContext : Context
    {
        private readonly Property<string> _privateNicknameProperty = new Property<string>();
        public Property<string> NicknameProperty { get { return _privateNicknameProperty; } }

        public string Nickname
        {
            get { return NicknameProperty.GetValue(); }
            set { NicknameProperty.SetValue(value); }
        }

        private readonly Property<int> _privateLevelProperty = new Property<int>();
        public Property<int> LevelProperty { get { return _privateLevelProperty; } }

        public int Level
        {
            get { return LevelProperty.GetValue(); }
            set { LevelProperty.SetValue(value); }
        }

        private readonly Property<int> _privateKillsProperty = new Property<int>();
        public Property<int> KillsProperty { get { return _privateKillsProperty; } }

        public int Kills
        {
            get { return KillsProperty.GetValue(); }
            set { KillsProperty.SetValue(value); }
        }

        private readonly Property<int> _privateDeathsProperty = new Property<int>();
        public Property<int> DeathsProperty { get { return _privateDeathsProperty; } }

        public int Deaths
        {
            get { return DeathsProperty.GetValue(); }
            set { DeathsProperty.SetValue(value); }
        }

        /// <summary>
        /// Holds the icon as a string exactly as assigned; nothing here resolves it to an image.
        /// </summary>
        private readonly Property<string> _privateClassIconProperty = new Property<string>();
        public Property<string> ClassIconProperty { get { return _privateClassIconProperty; } }

        public string ClassIcon
        {
            get { return ClassIconProperty.GetValue(); }
            set { ClassIconProperty.SetValue(value); }
        }
    }
}
