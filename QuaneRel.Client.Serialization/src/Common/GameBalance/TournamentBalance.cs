/*
 * Looks up tournament reward amounts per league for users and guilds from the balance data. Each
 * public getter passes one reward condition to GetSafe, which indexes the reward table by
 * condition first and then by league.
 */
using System;
using QuaneRel.Common.GameBalance.Formulas;
using QuaneRel.Common.GameBalance.Shared;
using QuaneRel.Db.Model.Entities.Static;

namespace QuaneRel.Common.GameBalance
{
	public class TournamentBalance
	{
		private readonly Calculator _calculator;
		private readonly IBalanceData _sd;

		public TournamentBalance(Calculator calculator, IBalanceData staticDataReadOnce)
		{
			if (calculator == null)
			{
				throw new ArgumentNullException("calculator");
			}
			if (staticDataReadOnce == null)
			{
				throw new ArgumentNullException("staticDataReadOnce");
			}
			_calculator = calculator;
			_sd = staticDataReadOnce;
		}


		/// <summary>
		/// Any failure of the lookup, such as a condition or league missing from the table, is
		/// written to the console and returns 0, so a caller cannot tell a missing entry from a
		/// zero reward.
		/// </summary>
		private int GetSafe(int league, TournamentLeagueReward.RewardCondition condition)
		{
			try
			{
				return _sd.TournamentLeagueRewards[condition][league].Value;
			}
			catch (Exception e)
			{
				Console.WriteLine(string.Format("League {0}: {1}", league, e));
				return 0;
			}
		}

		public int GetTournamentPromotionBonus(int league)
		{
			return GetSafe(league, TournamentLeagueReward.RewardCondition.UserPromotionBonus);
		}

		public int GetTournamentFirstPlaceBonus(int league)
		{
			return GetSafe(league, TournamentLeagueReward.RewardCondition.UserFirstPlaceBonus);
		}

		public int GetTournamentGuildFirstPlaceBonus(int league)
		{
			return GetSafe(league, TournamentLeagueReward.RewardCondition.GuildFirstPlaceBonus);
		}

		public int GetTournamentGuildPromotionBonus(int league)
		{
			return GetSafe(league, TournamentLeagueReward.RewardCondition.GuildPromotionBonus);
		}
	}
}
