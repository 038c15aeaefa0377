/*
 * Computes how much XP the selected character gained in a match, and its level and in-level
 * progress before and after, from that character class's balance table. Gained XP, old level and
 * new level are each computed on first read and cached, with -1 as the not-yet-computed marker.
 * The progress values and IsLevelUp are recomputed on each read from those cached values.
 */
using Tutorial;
using UnityClient;

namespace UI.Menu.Score.Calculators {
	public class CharacterRewardCalculator {
		#region data
		readonly INetworkManager _networkManager;
		readonly TutorialDataHandler _tutorialDataHandler;
		readonly QuaneRel.MatchResults _matchResults;

		readonly QuaneRel.Common.GameBalance.CharacterClassBalance _characterBalance;
		readonly int _characterXpBeforeMatch;

		int _gainedCharacterXp = -1;
		int _oldLevel = -1;
		int _newLevel = -1;
		#endregion

		#region construction
		public CharacterRewardCalculator (INetworkManager networkManager,
			TutorialDataHandler _tutorialDataHandler,
			QuaneRel.MatchResults matchResults,
			int characterXpBeforeMatch)
		{
			_networkManager = networkManager;
			// The parameter shares the field's name, so this. is needed to assign the field rather
			// than the parameter to itself.
			this._tutorialDataHandler = _tutorialDataHandler;
			_matchResults = matchResults;

			// The balance table is resolved once, for the class selected at construction time.
			_characterBalance = _networkManager.Client.StaticData.GameBalance.Player.Class (_networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.Class);

			_characterXpBeforeMatch = characterXpBeforeMatch;
		}
		#endregion

		#region properties
		public int GainedCharacterXp {
			get {
				// Match-reported XP is used unless tutorial phase 1 is completed and phase 2 is
				// not; in that case the selected character's stored total XP is taken instead.
				return _gainedCharacterXp == -1 ?
					_gainedCharacterXp = (_tutorialDataHandler.IsPhase1Completed != PhaseResult.Completed || _tutorialDataHandler.IsPhase2Completed == PhaseResult.Completed ? _matchResults.MyStats.CharacterXP : _networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.XP) :
					_gainedCharacterXp;
			}
		}

		public int OldLevel {
			get {
				return _oldLevel == -1 ? _oldLevel = _characterBalance.GetCurrentLevelByXP (_characterXpBeforeMatch) : _oldLevel;
			}
		}

		public int NewLevel {
			get {
				return _newLevel == -1 ? _newLevel = _characterBalance.GetCurrentLevelByXP (_characterXpBeforeMatch + GainedCharacterXp) : _newLevel;
			}
		}

		/// <summary>
		/// Maps XP to a 0 to 100 scale within the level: with level minimum 100 and next level
		/// minimum 201, maxXp is 200, coeff is 1, and 150 XP gives 50.
		/// </summary>
		float LevelProgress (int level, int levelXp) {
			var minXp = _characterBalance.GetMinXPForLevel (level);
			var maxXp = _characterBalance.GetMinXPForLevel (level + 1) - 1;
			var coeff = 100f / (maxXp - minXp);
			var ans = (levelXp - minXp) * coeff;
			SimpleLogger.Logger.Log ("level = " + level + ", levelXp = " + levelXp + ", minXp = " + minXp + ", maxXp = " + maxXp + ", coeff = " + coeff + ", ans = " + ans);
			return ans;
		}

		public float OldLevelProgress {
			get {
				return LevelProgress (OldLevel, _characterXpBeforeMatch);
			}
		}

		public float NewLevelProgress {
			get {
				return LevelProgress (NewLevel, _characterXpBeforeMatch + GainedCharacterXp);
			}
		}

		public bool IsLevelUp {
			get {
				return NewLevel > OldLevel;
			}
		}
		#endregion

		public override string ToString () {
			return string.Format ("[CharacterRewardCalculator: GainedCharacterXp={0}, OldLevel={1}, NewLevel={2}, OldLevelProgress={3}, NewLevelProgress={4}, IsLevelUp={5}]", GainedCharacterXp, OldLevel, NewLevel, OldLevelProgress, NewLevelProgress, IsLevelUp);
		}
	}
}
