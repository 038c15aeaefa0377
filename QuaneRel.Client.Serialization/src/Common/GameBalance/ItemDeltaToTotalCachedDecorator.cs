/*
 * Caches running stat totals for each pool position and upgrade stage, built by summing per-stage
 * deltas from a caller-supplied function. Get scans down from the requested stage to the highest
 * stage already cached, where a zero cell counts as empty. It then adds the delta for each missing
 * stage upward, storing every running total so later calls can resume from it.
 */
namespace QuaneRel.Common.GameBalance
{
    using System;
    using System.Threading;
    using QuaneRel.Common.GameBalance.Formulas;
    using QuaneRel.Db.Model.Entities.Static;

    public class ItemDeltaToTotalCachedDecorator
    {
        private readonly int[,] _statCache;

        public ItemDeltaToTotalCachedDecorator(int maxItemNumber, int maxUpgradeStage)
        {
            _statCache = new int[maxItemNumber + 1, maxUpgradeStage + 1];
            Thread.MemoryBarrier();
        }

        public int Get(int upgradeStage, int poolPositionNumber, Func<int, int> deltaPreviousToCurrentCalc)
        {
            if (upgradeStage == 0)
                return 0;

            int[,] statCache = _statCache;
            int knownHighestStage = upgradeStage;
            // Because zero marks an empty cell, a stage whose real total is 0 is recomputed on
            // every call. Column 0 is never written, so the scan stops there at worst and the sum
            // starts from 0. Example: stages 1 and 2 are cached and stage 4 is requested; the scan
            // stops at 2, then deltas for stages 3 and 4 are added and stored.
            while (knownHighestStage != 0 && statCache[poolPositionNumber, knownHighestStage] == 0)
                knownHighestStage--;

            Thread.MemoryBarrier();
            int result = knownHighestStage < 0 ? 0 : statCache[poolPositionNumber, knownHighestStage];
            Thread.MemoryBarrier();
            for (int i = knownHighestStage + 1; i <= upgradeStage; i++)
            {
                int deltaLevel = deltaPreviousToCurrentCalc(i) /* Value difference between current and prev stage*/;
                result += deltaLevel;
                statCache[poolPositionNumber, i] = result;
            }

            return result;
        }
    }
}
