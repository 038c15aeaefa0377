/*
 * Animates the character XP part of the match score. Counters for kills, assists, one-shot kills
 * and deaths run in turn. After each nonzero count, the XP progress mover animates the XP that
 * count earned before handing off to the next counter. Init wires this chain and needs
 * MatchResults, Score, GainedCharacterXp and the injected members set first; Start begins with the
 * kills counter. Rewards are capped at the first XP of the level beyond the unlocked tier, and
 * reaching that cap sets the lock, after which later counts skip the mover.
 */
using Ninject;
using SimpleLogger;
using UI.Menu.Score.Successors;
using UniRx;
using UnityClient;
using UnityClient.Common;

namespace UI.Menu.Score.Handlers {
	public class CharacterRewardHandler : ISuccessor, IUpdatable {
		#region data
		readonly INetworkManager _networkManager;
		readonly QuaneRel.Common.GameBalance.CharacterBalance _characterBalance;
		readonly QuaneRel.Common.GameBalance.CharacterClassBalance _characterClassBalance;
		readonly Calculators.KillsRewardCalculator _killsRewardCalculator;

		int _playerLevel;
		#endregion

		#region construction
		public CharacterRewardHandler (INetworkManager networkManager, Calculators.KillsRewardCalculator killsRewardCalculator) {
			_networkManager = networkManager;
			_killsRewardCalculator = killsRewardCalculator;

			_characterBalance = _networkManager.Client.StaticData.GameBalance.SharedCharacter;

			_characterClassBalance = _networkManager.Client.StaticData.GameBalance.Player.Class (
				_networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.Class
			);
		}
		#endregion

		public QuaneRel.MatchResults MatchResults {
			private get; set;
		}

		public ScoreContext Score {
			private get; set;
		}

		public int GainedCharacterXp {
			private get; set;
		}

		[Inject]
		public RewardElement Kills {
			get; set;
		}

		[Inject]
		public RewardElement Assists {
			get; set;
		}

		[Inject]
		public RewardElement OneShotKills {
			get; set;
		}

		[Inject]
		public RewardElement Deaths {
			get; set;
		}

		[Inject]
		public CharacterXpProgressMover CharacterXpProgressMover {
			get; set;
		}

		[Inject]
		public Tutorial.TutorialDataHandler TutorialDataHandler {
			get; set;
		}

		[Inject]
		public ScoreFiber Fiber {
			get; set;
		}

		#region public methods
		public void Init () {
			_playerLevel = _networkManager.Client.User.DbEntity.Level;
			// Hands the pre-match character XP to the calculator, which logs an error when it is
			// 0.
			_killsRewardCalculator.CharacterXp = ScoreContext.CharacterXpBeforeMatch;

			Kills.Visible = false;
			Assists.Visible = false;
			OneShotKills.Visible = false;
			Deaths.Visible = false;
			// When a mover run ends, its final XP decides whether the lock turns on.
			CharacterXpProgressMover.MoveFinished.Subscribe (CharacterXpFinished);

			Logger.Log ("CharacterXP = " + GainedCharacterXp);

			// A nonzero count gets an on-finish callback that loads the mover, which is made its
			// successor; a zero count hands off straight to the next counter with no XP animation.
			// For example, 0 kills and 2 assists run Kills, Assists, the mover, then OneShotKills.
			if (MatchResults.MyStats.Kills > 0) {
				Kills.Configure (0, MatchResults.MyStats.Kills, OnKillsFinished);
				Kills.Counter.Successor = CharacterXpProgressMover;
			}
			else {
				Kills.Configure (0, MatchResults.MyStats.Kills);
				Kills.Counter.Successor = Assists.Counter;
			}

			if (MatchResults.MyStats.Assists > 0) {
				Assists.Configure (0, MatchResults.MyStats.Assists, OnAssistsFinished);
				Assists.Counter.Successor = CharacterXpProgressMover;
			}
			else {
				Assists.Configure (0, MatchResults.MyStats.Assists);
				Assists.Counter.Successor = OneShotKills.Counter;
			}

			if (MatchResults.MyStats.OneShotKills > 0) {
				OneShotKills.Configure (0, MatchResults.MyStats.OneShotKills, OnOneShotKillsFinished);
				OneShotKills.Counter.Successor = CharacterXpProgressMover;
			}
			else {
				OneShotKills.Configure (0, MatchResults.MyStats.OneShotKills);
				OneShotKills.Counter.Successor = Deaths.Counter;
			}

			// Deaths earn no XP here; when the deaths count finishes, the handler ends through
			// Finish.
			Deaths.Configure (0, MatchResults.MyStats.Deaths, Finish);
		}

		public void Start () {
			Logger.Log ();
			Kills.StartCounter ();
		}
		#endregion

		private void OnKillsFinished () {
			int initialXp = ScoreContext.CharacterXpBeforeMatch;
			// When phase 1 is not completed or phase 2 is completed, the kills reward comes from
			// the calculator; otherwise all of GainedCharacterXp is shown in this one step.
			int rewardXp = (TutorialDataHandler.IsPhase1Completed != Tutorial.PhaseResult.Completed || TutorialDataHandler.IsPhase2Completed == Tutorial.PhaseResult.Completed) ? _killsRewardCalculator.GetRewardXP (MatchResults.MyStats.Kills) : GainedCharacterXp;
			rewardXp = CalcMaxRewardXp (initialXp, rewardXp);

			Logger.Log ("initialXp " + initialXp + ", rewardXp = " + rewardXp);
			Logger.Log ("inititalCharacterLevel = " + _characterClassBalance.GetCurrentLevelByXP (initialXp) + ", afterRewardCharacterLevel = " + _characterClassBalance.GetCurrentLevelByXP (initialXp + rewardXp));

			CharacterXpProgressMover.SetData (Score.CharacterClassLevel, initialXp, rewardXp, 1f);
			// Routes the mover onward to the assists counter, continuing the chain.
			CharacterXpProgressMover.Successor = Assists.Counter;
		}

		private void OnAssistsFinished () {
			// Once locked, no more XP is animated: the counter skips the mover and goes straight
			// to the next counter.
			if (this.Score.CharacterLockHandler.Locked) {
				Assists.Counter.Successor = OneShotKills.Counter;
				return;
			}

			// The starting XP includes the kills reward, so this step continues from where the
			// kills step ended.
			var initialXp = ScoreContext.CharacterXpBeforeMatch + _killsRewardCalculator.GetRewardXP (MatchResults.MyStats.Kills);
			var rewardXp = _killsRewardCalculator.GetRewardXP (0, MatchResults.MyStats.Assists);
			rewardXp = CalcMaxRewardXp (initialXp, rewardXp);

			Logger.Log ("initialXp " + initialXp + ", rewardXp = " + rewardXp);
			Logger.Log ("inititalCharacterLevel = " + _characterClassBalance.GetCurrentLevelByXP (initialXp) + ", afterRewardCharacterLevel = " + _characterClassBalance.GetCurrentLevelByXP (initialXp + rewardXp));

			CharacterXpProgressMover.SetData (Score.CharacterClassLevel, initialXp, rewardXp, 1f);
			CharacterXpProgressMover.Successor = OneShotKills.Counter;
		}

		private void OnOneShotKillsFinished () {
			if (this.Score.CharacterLockHandler.Locked) {
				OneShotKills.Counter.Successor = Deaths.Counter;
				return;
			}

			// The starting XP adds the kills and assists rewards, so the bar resumes from the
			// previous step's end.
			var initialXp = ScoreContext.CharacterXpBeforeMatch + _killsRewardCalculator.GetRewardXP (MatchResults.MyStats.Kills, MatchResults.MyStats.Assists);
			var rewardXp = _killsRewardCalculator.GetRewardXP (0, 0, MatchResults.MyStats.OneShotKills);
			rewardXp = CalcMaxRewardXp (initialXp, rewardXp);

			Logger.Log ("initialXp " + initialXp + ", rewardXp = " + rewardXp);
			Logger.Log ("inititalCharacterLevel = " + _characterClassBalance.GetCurrentLevelByXP (initialXp) + ", afterRewardCharacterLevel = " + _characterClassBalance.GetCurrentLevelByXP (initialXp + rewardXp));

			CharacterXpProgressMover.SetData (Score.CharacterClassLevel, initialXp, rewardXp, 1f);
			CharacterXpProgressMover.Successor = Deaths.Counter;
		}

		private void CharacterXpFinished (int newXp) {
			var maxCharacterLevel = _networkManager.Client.Balance.SharedCharacter.GetNewTierInfo (_networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.NewTierMaxNr).MaxLevel;

			// With tier maximum level 10 and level 11 starting at 5000 XP, a final XP of 5000 or
			// more sets Locked.
			if (newXp >= _characterClassBalance.GetMinXPForLevel (maxCharacterLevel + 1)) {
				this.Score.CharacterLockHandler.Locked = true;
			}
		}

		/// <summary>
		/// Trims a reward so that initial plus reward does not pass the first XP of the level above
		/// the tier maximum. With that threshold at 1000, initial 950 and reward 100 give 50, and
		/// initial 1200 gives 0. A sum exactly at the threshold passes unchanged.
		/// </summary>
		private int CalcMaxRewardXp (int intitialXp, int rewardXp) {
			var maxCharacterLevel = _networkManager.Client.Balance.SharedCharacter.GetNewTierInfo (_networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.NewTierMaxNr).MaxLevel;
			var mixXpforLevel = _characterClassBalance.GetMinXPForLevel (maxCharacterLevel + 1);
			if (intitialXp + rewardXp > mixXpforLevel) {
				UnityEngine.Debug.Log ("maxCharacterLevel = " + maxCharacterLevel + ", mixXpforLevel = " + mixXpforLevel);
				var maxRewardXp = mixXpforLevel - intitialXp;
				return maxRewardXp <= 0 ? 0 : maxRewardXp;
			}
			else {
				UnityEngine.Debug.Log ("maxCharacterLevel = " + maxCharacterLevel + ", rewardXp = " + rewardXp);
				return rewardXp;
			}
		}

		public ISuccessor Successor {
			get;
			set;
		}

		#region private methods
		/// <summary>
		/// Delays the hand-off to the Successor by 500 on the score fiber; with no Successor,
		/// nothing further runs.
		/// </summary>
		private void Finish () {
			Fiber.Schedule (() => {
				if (Successor != null) {
					Successor.Start ();
				}
			}, 500);
		}
		#endregion

		/// <summary>
		/// Ticks every counter and the mover on each call, whichever of them is currently running.
		/// </summary>
		public void Update () {
			Kills.Counter.Update ();
			CharacterXpProgressMover.Update ();

			Assists.Counter.Update ();

			OneShotKills.Counter.Update ();

			Deaths.Counter.Update ();
		}
	}
}
