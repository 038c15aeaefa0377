/*
 * Gives character tier and level figures taken from the calculator, and derives the highest
 * character level from them.
 */
using System;
using QuaneRel.Db.Model.Services;
using QuaneRel.Common.GameBalance.Formulas;
using QuaneRel.Common.GameBalance.Shared;

namespace QuaneRel.Common.GameBalance
{
	public class CharacterBalance
	{
		private readonly Calculator _calculator;
		private readonly IBalanceData _balanceData;

		public CharacterBalance(Calculator calculator, IBalanceData balanceData)
		{
			// Both dependencies are required, and either being null throws at construction.
			if (calculator == null) throw new ArgumentNullException("calculator");
			if (balanceData == null) throw new ArgumentNullException("balanceData");
			_calculator = calculator;
			_balanceData = balanceData;
		}

		public int NewTiersPerClass { get { return _calculator.NewTiersPerClass; } }

		public int NewTiersLevelsPerTier { get { return _calculator.NewTiersLevelsPerTier; } }

		/// <summary>
		/// The top level is tiers times levels per tier, so for example 5 tiers of 10 levels give
		/// 50.
		/// </summary>
		public int MaxCharacterLevel { get { return NewTiersPerClass * NewTiersLevelsPerTier; } }

		public NewTierInfo GetNewTierInfo(int nr)
		{
			return _calculator.GetNewTierInfo(nr);
		}

		public int GetClassNewTierNr(int level)
		{
			return _calculator.GetClassNewTierNr(level);
		}
	}
}
