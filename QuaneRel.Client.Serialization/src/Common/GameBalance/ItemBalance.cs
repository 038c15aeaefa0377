/*
 * Exposes item upgrade-stage rules by character level, passing every query straight to a
 * Formulas.Calculator supplied at construction; the class holds no state or logic of its own, so
 * the results are whatever that calculator computes.
 */
using System;
using QuaneRel.Common.Shared;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;

namespace QuaneRel.Common.GameBalance
{
    public class ItemBalance
    {
        private readonly Formulas.Calculator _calculator;

        /// <summary>
        /// The calculator is required; null throws ArgumentNullException, so later calls can use it
        /// without checks.
        /// </summary>
        public ItemBalance(Formulas.Calculator calculator)
        {
            if (calculator == null)
            {
                throw new ArgumentNullException("calculator");
            }
            _calculator = calculator;
        }

        /// <summary>
        /// Both out values come from the calculator for the given character level.
        /// </summary>
        public void GetItemUpgradeStagesForCharacterLevel(int characterLevel, out int min, out int max)
        {
            _calculator.GetItemUpgradeStagesForCharacterLevel(characterLevel, out min, out max);
        }

        public int GetItemMaxUpgradeStage(int characterLevel)
        {
            return _calculator.GetItemMaxUpgradeStage(characterLevel);
        }

        public int ItemUpgradesPerCharacterLevel
        {
            get { return _calculator.ItemUpgradesPerCharacterLevel; }
        }

        public int GetItemMinCharacterLevelForUpgradeStage(int upgradeStage)
        {
            return _calculator.GetItemMinCharacterLevelForUpgradeStage(upgradeStage);
        }
    }
}
