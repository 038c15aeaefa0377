using System.Collections.Generic;

namespace QuaneRel.Talents
{
    /// <summary>
    /// Talent checks for one hero class.
    /// </summary>
    public interface IHeroTalentService
    {
        /// <summary>
        /// Ids of the hero's talents the player has not viewed yet.
        /// </summary>
        List<int> CheckHeroTalentsForUnlock(int heroId);

        /// <summary>
        /// Ids of the hero's talents that can be upgraded now.
        /// </summary>
        List<int> CheckHeroTalentsForUpgrade(int heroId);
    }
}
