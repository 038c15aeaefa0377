/*
 * Computes account XP gained in a match, and the old and new user levels, from the player balance
 * table. Each of these is cached on first read behind a -1 marker, while the progress percentages
 * and IsLevelUp are derived on each read. ToString reads every value, so calling it forces all
 * lazy computation.
 */
using Tutorial;
using UnityClient;

namespace UI.Menu.Score.Calculators {
	public class UserRewardCalculator {
		#region data
		readonly INetworkManager _networkManager;
		readonly TutorialDataHandler _tutorialDataHandler;
		readonly QuaneRel.MatchResults _matchResults;

		readonly QuaneRel.Common.GameBalance.PlayerBalance _playerBalance;
		readonly int _userXpBeforeMatch;

		int _gainedUserXp = -1;
		int _oldLevel = -1;
		int _newLevel = -1;
		#endregion
		
		#region construction
		public UserRewardCalculator (INetworkManager networkManager,
			TutorialDataHandler tutorialDataHandler,
			QuaneRel.MatchResults matchResults,
			int userXpBeforeMatch)
		{
			_networkManager = networkManager;
			_tutorialDataHandler = tutorialDataHandler;
			_matchResults = matchResults;

			_playerBalance = _networkManager.Client.StaticData.GameBalance.Player;

			_userXpBeforeMatch = userXpBeforeMatch;
		}
		#endregion

		#region properties
		public int GainedUserXp {
			get {
				// Match-reported XP is used unless tutorial phase 1 is completed and phase 2 is
				// not; in that case the user's stored total XP is used.
				return _gainedUserXp == -1 ?
					_gainedUserXp = (_tutorialDataHandler.IsPhase1Completed != PhaseResult.Completed || _tutorialDataHandler.IsPhase2Completed == PhaseResult.Completed ? _matchResults.MyStats.UserXP : _networkManager.Client.User.DbEntity.XP) :
					_gainedUserXp;
			}
		}

		public int OldLevel {
			get {
				return _oldLevel == -1 ? _oldLevel = _playerBalance.GetCurrentLevelByXP (_userXpBeforeMatch) : _oldLevel;
			}
		}

		public int NewLevel {
			get {
				// Adds gained XP to the pre-match XP, so reading this also caches GainedUserXp.
				return _newLevel == -1 ? _newLevel = _playerBalance.GetCurrentLevelByXP (_userXpBeforeMatch + GainedUserXp) : _newLevel;
			}
		}

		/// <summary>
		/// Gives the percent through the level, with maxXp one below the next level's minimum: with
		/// minimums 0 and 51, coeff is 2 and 20 XP gives 40.
		/// </summary>
		float LevelProgress (int level, int levelXp) {
			var minXp = _playerBalance.GetMinXPForLevel (level);
			var maxXp = _playerBalance.GetMinXPForLevel (level + 1) - 1;
			var coeff = 100f / (maxXp - minXp);
			return (levelXp - minXp) * coeff;
		}

		public float OldLevelProgress {
			get {
				return LevelProgress (OldLevel, _userXpBeforeMatch);
			}
		}

		public float NewLevelProgress {
			get {
				return LevelProgress (NewLevel, _userXpBeforeMatch + GainedUserXp);
			}
		}

		public bool IsLevelUp {
			get {
				return NewLevel > OldLevel;
			}
		}
		#endregion

		public override string ToString () {
			return string.Format ("[UserRewardCalculator: GainedUserXp={0}, OldLevel={1}, NewLevel={2}, OldLevelProgress={3}, NewLevelProgress={4}, IsLevelUp={5}]", GainedUserXp, OldLevel, NewLevel, OldLevelProgress, NewLevelProgress, IsLevelUp);
		}
	}
}
