/*
 * Turns balance-table XP thresholds into progress fractions and max-level checks for heroes and
 * the player, reading every threshold through networkManager.Client.Balance.
 */
using QuaneRel.Client;
using QuaneRel.Db.Model.Entities;
using UnityClient;

namespace QuaneRel.Utils
{
    public static class BalanceUtils
    {
        /// <summary>
        /// Gives the fraction of the way from the current level's minimum XP to the next level's.
        /// With thresholds 1000 and 1500 and XP 1250, the result is (250 + 0.01) / 500 ≈ 0.50002,
        /// and the 0.01 keeps a hero sitting exactly on a threshold slightly above zero.
        /// </summary>
        public static float CalculateCharacterXP(INetworkManager networkManager, CharacterPublicInfoHolder hero)
        {
            int playerLevel = hero.Level;
            int minLevelXp = networkManager.Client.Balance.Player.Class(hero.Class).GetMinXPForLevel(playerLevel);
            int xpToLevel = networkManager.Client.Balance.Player.Class(hero.Class).GetMinXPForLevel(playerLevel + 1);

            // This is float division, so equal thresholds give infinity or NaN rather than an
            // exception.
            float delta = xpToLevel - minLevelXp;
            float current = hero.XP - minLevelXp;
            return (current + 0.01f) / delta;
        }


        /// <summary>
        /// Gives the same fraction for the XP held before gainedXp was added, still measured
        /// against the current level. If the gain crossed a level boundary the result is negative:
        /// XP 1250 with 300 gained and a 1000 minimum gives (-50 + 0.01) / 500.
        /// </summary>
        public static float CalculateCharacterXPInBattle(INetworkManager networkManager,
            CharacterPublicInfoHolder hero, int gainedXp)
        {
            int previousLevel = hero.Level;
            int minLevelXp = networkManager.Client.Balance.Player.Class(hero.Class).
                GetMinXPForLevel(previousLevel);
            int xpToLevel = networkManager.Client.Balance.Player.Class(hero.Class).
                GetMinXPForLevel(previousLevel + 1);

            float delta = xpToLevel - minLevelXp;
            float current = hero.XP - gainedXp - minLevelXp;
            return (current + 0.01f) / delta;
        }


        /// <summary>
        /// Player-level progress, not tied to a hero class: xp 1250 at a level starting at 1000
        /// with a 500 delta gives 0.5, and no 0.01 bias is added.
        /// </summary>
        public static float UserLevelProgress01(INetworkManager networkManager, int xp, int level)
        {
            return (xp - networkManager.Client.Balance.Player.GetMinXPForLevel(level)) /
                   (float) networkManager.Client.Balance.Player.GetXPDeltaToNextLevel(level);
        }

        /// <summary>
        /// Returns true once the level reaches the max level of the tier numbered NewTierMaxNr;
        /// levels above it count as well.
        /// </summary>
        public static bool CharacterReachedfMaxLevelInTier(INetworkManager networkManager, Character character)
        {
            int tierNr = character.PublicInfo.NewTierMaxNr;

            int tierMaxLevel = networkManager.Client.Balance.SharedCharacter.GetNewTierInfo(tierNr).MaxLevel;
            return character.PublicInfo.Level >= tierMaxLevel;
        }

        /// <summary>
        /// Compares against the single global level cap and ignores tiers.
        /// </summary>
        public static bool CharacterReachedMaxLevel(INetworkManager networkManager, Character character)
        {
            return character.PublicInfo.Level >= networkManager.Client.Balance.SharedCharacter.MaxCharacterLevel;
        }
    }
}
