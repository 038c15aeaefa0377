/*
 * Rounds a float down, or up with a probability equal to its fractional part; for example, 2.3
 * gives 3 when 0.3 beats the random roll. With withChance false it just truncates.
 */
using QuaneRel.Shared;

namespace QuaneRel.Common.GameBalance
{
    public static class GameBalanceFloatExtensions
    {
        public static int CountValueWithChance(this float sourceValue, bool withChance = true)
        {
            float fractional = sourceValue % 1;
            float fixedPart = sourceValue - fractional;
            if (!withChance)
            {
                return (int)fixedPart;
            }
            if (fractional > SharedUtilities.Rng.NextDouble())
            {
                fixedPart++;
            }
            return (int)fixedPart;
        }
    }
}
