/*
 * Bound context that decides whether the selected character's progress is locked, meaning its
 * level exceeds the maximum level of its highest unlocked tier. ConfigureWithOldUser and InitLock
 * record the pre-match lock state. ConfigureWithNewUser reads the current levels from the user
 * entity and records the post-match state, and BecameLocked compares the two. Start refreshes
 * Locked, starts the successor chain, then invokes the stored action.
 */
using System;
using EZData;
using SimpleLogger;
using UI.Menu.Score;
using UnityClient;
using UnityClient.Common;

namespace UI.Menu.Score.Handlers {
	public class CharacterLockHandler : Context, ISuccessor, IUpdatable {
		#region data
		readonly INetworkManager _networkManager;

		int _characterLevel;
		int _playerLevel;

		Action _successor;

		bool _oldCharacterLocked;
		bool _newCHaracterLocked;

		readonly Property<int> _privatePlayerLevelRequiredProperty = new Property<int> ();
		readonly Property<bool> _privateLockedProperty = new Property<bool> ();
		#endregion

		#region construction
		public CharacterLockHandler (INetworkManager networkManager) {
			_networkManager = networkManager;
		}
		#endregion

		/// <summary>
		/// Uses the levels from ConfigureWithOldUser, so call it after that; the result is kept as
		/// the pre-match state for BecameLocked.
		/// </summary>
		public bool InitLock () {
			Locked = CharacterProgressLocked;
			_oldCharacterLocked = Locked;
			return Locked;
		}

		public void ConfigureWithOldUser (int characterLevel, int playerLevel, Action successor) {
			_characterLevel = characterLevel;
			_playerLevel = playerLevel;
			_successor = successor;
		}

		public void IncreasePlayerLevel () {
			_playerLevel += 1;
		}

		public void ConfigureWithNewUser () {
			_characterLevel = _networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.Level;
			_playerLevel = _networkManager.Client.User.DbEntity.Level;
			Logger.Log ("characterXp = " + _networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.XP + ", characterLevel = " + _characterLevel + ", playerLevel = " + _playerLevel);

			// Clearing the action means a later Start only runs the Successor chain.
			_newCHaracterLocked = CharacterProgressLocked;
			_successor = null;
		}

		public int MaxCharacterLevelForTier {
			get { return _networkManager.Client.Balance.SharedCharacter.GetNewTierInfo (_networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.NewTierMaxNr).MaxLevel; }
		}

		/// <summary>
		/// With a tier maximum of 10, level 10 is unlocked and level 11 is locked.
		/// </summary>
		public bool CharacterProgressLocked {
			get { return _characterLevel > MaxCharacterLevelForTier; }
		}

		public Property<int> PlayerLevelRequiredProperty {
			get { return _privatePlayerLevelRequiredProperty; }
		}

		public int PlayerLevelRequired {
			get {
				return PlayerLevelRequiredProperty.GetValue ();
			}
			set {
				PlayerLevelRequiredProperty.SetValue (value, false);
			}
		}

		public Property<bool> LockedProperty {
			get {
				return _privateLockedProperty;
			}
		}

		public bool Locked {
			get {
				return LockedProperty.GetValue ();
			}
			set {
				LockedProperty.SetValue (value, false);
			}
		}

		/// <summary>
		/// The Successor chain is started before the stored action runs.
		/// </summary>
		public void Start () {
			Locked = CharacterProgressLocked;

			Logger.Log ("Successor type = " + (Successor == null ? null : Successor.GetType ()) + ", Locked = " + Locked + ", MaxCharacterLevelForTier = " + MaxCharacterLevelForTier);

			if (Successor != null) {
				Successor.Start ();
			}

			if (_successor != null) {
				_successor ();
			}
		}

		public void Update () {}

		/// <summary>
		/// True only when InitLock saw an unlocked character and ConfigureWithNewUser saw a locked
		/// one.
		/// </summary>
		public bool BecameLocked {
			get { return !_oldCharacterLocked && _newCHaracterLocked; }
		}

		public ISuccessor Successor {
			get;
			set;
		}
	}
}
