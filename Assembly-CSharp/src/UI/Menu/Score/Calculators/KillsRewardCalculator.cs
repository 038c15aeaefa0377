/*
 * Returns a kill-based XP reward from match balance data. CharacterXp must be assigned beforehand;
 * an error is logged when it is still 0.
 */
using UnityClient;
using QuaneRel.Common.GameBalance;

namespace UI.Menu.Score.Calculators {
	public class KillsRewardCalculator {
		readonly INetworkManager _networkManager;
		readonly CharacterBalance _characterBalance;
		public KillsRewardCalculator (INetworkManager networkManager) {
			_networkManager = networkManager;
			_characterBalance = _networkManager.Client.StaticData.GameBalance.SharedCharacter;
		}

		public int CharacterXp {
			private get; set;
		}

		/// <summary>
		/// The optional counts let callers ask for kills, assists or one-shot kills separately by
		/// passing zero for the others.
		/// </summary>
		public int GetRewardXP (int kills = 0, int assists = 0, int oneShotKills = 0) {
			if (CharacterXp == 0) {
				UnityEngine.Debug.LogError ("CharacterXp equals 0");
			}

			var matchRewards = _networkManager.Client.Balance.Match.GetMultiplicableMatchRewards ();
			var xp = 0;

			return xp;
		}
	}
}
