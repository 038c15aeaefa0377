using QuaneRel.Common.GameBalance.Shared;

namespace QuaneRel.Common.GameBalance.Formulas
{
    public interface IExperienceCalculator
    {
        /// <summary>
        /// Returns experience min value for level
        /// </summary>
        int GetMinXPForLevel(int level);
        /// <summary>
        /// Returns experience min and max values for level
        /// </summary>
        void GetXPForLevel(int level, out int min, out int max);

        /// <summary>
        /// Returns delta in xp between start of current level and the length of current level
        /// </summary>
        int GetXPDeltaToNextLevel(int currentLevel);
        /// <summary>
        /// Reverse lookup: from an xp value, the level whose GetXPForLevel min–max range holds it.
        /// Keep both directions in agreement when a formula changes.
        /// </summary>
        int GetCurrentLevelByXP(int xp);
    }
}
