/*
 * Derives the player's level, the XP bounds of that level and the progress figures from a settable
 * experience total. Nothing is cached: each property asks the player balance again on every read,
 * so changing Xp updates all of them. The progress properties all go through Progress, which
 * places Xp linearly between two XP marks.
 */
using QuaneRel.Common.GameBalance;

namespace UnityClient.Entities.UserInfo
{
    /// <summary>
    /// The player's level, worked out from experience by the game balance. Levels are grouped in
    /// categories of LEVELS_PER_CATEGORY levels (1-10 is category 1, 11-20 category 2...).
    /// </summary>
    public class UserLevel : IUserLevel
    {
        private const int LEVELS_PER_CATEGORY = 10;

        private readonly PlayerBalance _balance;

        public UserLevel(int xp)
        {
            _balance = NetworkManager.Instance.Client.Balance.Player;
            Xp = xp;
        }

        public int Xp { get; set; }

        public int Level
        {
            get { return _balance.GetCurrentLevelByXP(Xp); }
        }

        public bool IsMax
        {
            get { return Level >= _balance.MaxLevel; }
        }

        public int BeginXPForCurrentLevel
        {
            get { return _balance.GetMinXPForLevel(Level); }
        }

        public int EndXPForCurrentLevel
        {
            get { return BeginXPForCurrentLevel + _balance.GetXPDeltaToNextLevel(Level); }
        }

        /// <summary>
        /// 0 at the start of the level, nearing 1 just before the next; 1 at the top level.
        /// </summary>
        public float LevelProgress
        {
            get { return IsMax ? 1f : Progress(BeginXPForCurrentLevel, EndXPForCurrentLevel); }
        }

        public int Category
        {
            get { return (Level - 1) / LEVELS_PER_CATEGORY + 1; }
        }

        public float CategoryProgress
        {
            get
            {
                int firstLevel = (Category - 1) * LEVELS_PER_CATEGORY + 1;
                int nextCategoryLevel = firstLevel + LEVELS_PER_CATEGORY;
                // In the last category, the first level of the next category lies past MaxLevel,
                // so progress runs to MaxLevel's XP threshold instead. For example, with MaxLevel
                // 25 and level 23, firstLevel is 21 and nextCategoryLevel is 31, which takes this
                // branch.
                if (nextCategoryLevel > _balance.MaxLevel)
                {
                    return IsMax ? 1f : Progress(_balance.GetMinXPForLevel(firstLevel), _balance.GetMinXPForLevel(_balance.MaxLevel));
                }
                return Progress(_balance.GetMinXPForLevel(firstLevel), _balance.GetMinXPForLevel(nextCategoryLevel));
            }
        }

        public float CategoryProgressInPercent
        {
            get { return CategoryProgress * 100f; }
        }

        private float Progress(int beginXp, int endXp)
        {
            // For example, beginXp 100, endXp 300 and Xp 250 give 150 / 200 = 0.75. An empty or
            // inverted span returns 1, which also avoids dividing by zero. The result is not
            // clamped.
            return endXp > beginXp ? (float)(Xp - beginXp) / (endXp - beginXp) : 1f;
        }
    }
}
