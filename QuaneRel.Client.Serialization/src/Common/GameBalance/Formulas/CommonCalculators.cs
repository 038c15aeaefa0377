/*
 * Provides two IExperienceCalculator implementations that convert between character level and
 * cumulative XP, plus an extension that gives the XP remaining to the next level.
 * ExperienceCachedDeltaCalculator builds its whole cumulative table in the constructor from a
 * per-level delta function, and stops where the running sum would overflow int.
 * ExperienceCachedFinalCalculator takes the cumulative XP per level straight from a formula and
 * fills its caches lazily, one level at a time, without locks. Both find a level from an XP amount
 * by binary search over the minimum XP of each level.
 */
using System;
using System.Threading;


namespace QuaneRel.Common.GameBalance.Formulas
{
    /// <summary>
    /// Провайдер экспы
    /// </summary>
    public class ExperienceCachedDeltaCalculator : IExperienceCalculator
    {
        private readonly int _maxLevel;
        private readonly int[] _levelToXP;
        private readonly int[] _levelToNextLevelXPDelta;

        /// <summary>
        /// Fills _levelToXP so that entry n holds the XP needed to reach level n: entry 1 is 0, and
        /// entry n + 1 adds the delta for level n. For example, deltas of 100, 150 and 200 with
        /// maxLevel 2 put 100, 250 and 450 in entries 2, 3 and 4, and _maxLevel ends at 3.
        /// </summary>
        public ExperienceCachedDeltaCalculator(Func<int, int> currentToNextLevelXPDelta, int maxLevel)
        {
            _maxLevel = maxLevel;
            if (currentToNextLevelXPDelta == null) throw new ArgumentNullException("currentToNextLevelXPDelta");
            // Optimize for random xp request (not incremental one-by-one)
            _levelToXP = new int[maxLevel + 3];
            _levelToNextLevelXPDelta = new int[maxLevel + 2];
            var totalXp = 0;
            for (var level = 1; level < _levelToNextLevelXPDelta.Length; ++level)
            {
                try
                {
                    var xpDelta = currentToNextLevelXPDelta(level);
                    _levelToNextLevelXPDelta[level] = xpDelta;
                    // The checked addition throws on int overflow. The catch then leaves _maxLevel
                    // at the last level whose sum fit and skips storing the total that overflowed.
                    totalXp = checked(totalXp + xpDelta);
                    _maxLevel = level;
                }
                catch (OverflowException)
                {
                    // get safe max level (int counter is overflowed)
                    break;
                }
                _levelToXP[level + 1] = totalXp;
            }
        }

        /// <summary>
        /// Levels above the cap return the minimum XP of the cap level.
        /// </summary>
        public int GetMinXPForLevel(int level)
        {
            if (level > _maxLevel)
            {
                return _levelToXP[_maxLevel];
            }
            return _levelToXP[level];
        }

        public void GetXPForLevel(int level, out int min, out int max)
        {
            min = GetMinXPForLevel(level);
            // The upper bound is one below the next level's minimum; past the cap, the range
            // collapses to the minimum.
            max = level > _maxLevel ? min : _levelToXP[level + 1] - 1;
        }

        public int GetXPDeltaToNextLevel(int currentLevel)
        {
            if (currentLevel >= _maxLevel) return 0;
            return _levelToNextLevelXPDelta[currentLevel];
        }

        /// <summary>
        /// Finds the highest level whose minimum XP is at most xp, searching entries 0 to _maxLevel
        /// + 1, and returns at least 1. With the table above, 120 XP gives level 2. An exact match
        /// ends the search at once.
        /// </summary>
        public int GetCurrentLevelByXP(int xp)
        {
            // Non-linear memory access causes problems while calculating on the fly
            // lets optimize with binary search algorithm
            var res = _maxLevel;
            var lowVal = 0;
            var topVal = _maxLevel + 1;
            while (lowVal <= topVal)
            {
                var i = (topVal + lowVal)/2;
                var curLevelXp = _levelToXP[i];
                if (curLevelXp <= xp)
                {
                    res = i;
                    if (curLevelXp == xp)
                    {
                        break;
                    }
                    lowVal = i + 1;
                }
                else
                {
                    topVal = i - 1;
                }
            }
            if (res < 1)
            {
                res = 1;
            }
            return res;
        }
    }

    /// <summary>
    /// Провайдер экспы для формулы, где для 
    /// рассчёта нужна только исходная формула уровня
    /// </summary>
    public class ExperienceCachedFinalCalculator : IExperienceCalculator
    {
        private readonly Func<int, int> _levelXPFormula;
        private readonly int _max;

        private readonly int?[] _levelToXP;
        private readonly int?[] _levelToNextLevelXPDelta;

        /// <summary>
        /// Levels are clamped to _max, which is one above the max passed in, and both caches hold
        /// indexes 0 to _max.
        /// </summary>
        public ExperienceCachedFinalCalculator(Func<int, int> levelXPFormula, int max)
        {
            if (levelXPFormula == null)
            {
                throw new ArgumentNullException("levelXPFormula");
            }
            _levelXPFormula = levelXPFormula;
            // we need _max + 1 storage
            max = max + 1;
            _max = max;
            _levelToXP = new int?[max + 1]; // if max == level then GetMinXPForLevel(max + 1) will be called
            _levelToNextLevelXPDelta = new int?[max + 1];
        }

        public int GetMinXPForLevel(int level)
        {
            if (level > _max)
            {
                return GetMinXPForLevel(_max);
            }
            var cached = _levelToXP[level];
            // The barriers order the cache read and write around the formula call. If two threads
            // miss the cache together, both call the formula and both store its result.
            Thread.MemoryBarrier();
            if (cached == null)
            {
                cached = _levelXPFormula(level);
                Thread.MemoryBarrier();
                _levelToXP[level] = cached;
            }
            return cached.Value;
        }

        public int GetXPDeltaToNextLevel(int currentLevel)
        {
            if (currentLevel >= _max) return 0;
            var cached = _levelToNextLevelXPDelta[currentLevel];
            Thread.MemoryBarrier();
            if (cached == null)
            {
                cached = CalculateXPDeltaToNextLevel(currentLevel);
                Thread.MemoryBarrier();
                _levelToNextLevelXPDelta[currentLevel] = cached;
            }
            return cached.Value;
        }

        private int CalculateXPDeltaToNextLevel(int currentLevel)
        {
            if (currentLevel >= _max) return 0;
            // The delta is computed straight from the formula at both levels, not through the
            // min-XP cache.
            return _levelXPFormula(currentLevel + 1) - _levelXPFormula(currentLevel);
        }

        public void GetXPForLevel(int level, out int min, out int max)
        {
            min = GetMinXPForLevel(level);
            // At or above _max, the range collapses to the minimum.
            max = level >= _max ? min : GetMinXPForLevel(level+1) - 1;
        }

        public int GetCurrentLevelByXP(int xp)
        {
            // Non-linear memory access causes problems while calculating on the fly
            // lets optimize with binary search algorithm
            return BinarySearchForCurrentLevelByXP(xp, _max);
        }

        /// <summary>
        /// Searches levels 0 to maxLevel, calling the formula only for the levels it probes, and
        /// clamps the result to the range 1 to maxLevel.
        /// </summary>
        private int BinarySearchForCurrentLevelByXP(int xp, int maxLevel)
        {
            var res = maxLevel;
            var lowVal = 0;
            var topVal = res;
            while (lowVal <= topVal)
            {
                var i = (topVal + lowVal) / 2;
                var curLevelXp = GetMinXPForLevel(i);
                if (curLevelXp <= xp)
                {
                    res = i;
                    if (curLevelXp == xp)
                    {
                        break;
                    }
                    lowVal = i + 1;
                }
                else
                {
                    topVal = i - 1;
                }
            }
            if (res < 1)
            {
                res = 1;
            }
            else
            {
                if (res > maxLevel)
                {
                    res = maxLevel;
                }
            }
            return res;
        }
    }

    public static class ExperienceCalculatorExtensions
    {
        /// <summary>
        /// Returns the XP still needed to reach the next level; at 120 XP in the delta example,
        /// that is 250 - 120 = 130. Past the last threshold, the next level's minimum is clamped,
        /// so the result can be zero or negative.
        /// </summary>
        public static int GetXPDeltaToNextLevelByCurrentXp(this IExperienceCalculator calc, int currentXp)
        {
            if (calc == null) throw new ArgumentNullException("calc");

            var currentLevel = calc.GetCurrentLevelByXP(currentXp);
            var nextLevelMinXp = calc.GetMinXPForLevel(currentLevel + 1);
            return nextLevelMinXp - currentXp;
        }
    }
}
