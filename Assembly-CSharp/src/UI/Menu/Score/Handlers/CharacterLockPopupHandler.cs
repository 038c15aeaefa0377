/*
 * Bound popup shown when the selected character's next level needs a tier above the highest one
 * unlocked. Start fills in the lowercased class name and the required tier. It then either shows
 * the popup and stops, or passes straight to the Successor. Once the popup is shown, the chain
 * resumes only through ClosePopup.
 */
using System;
using EZData;
using SimpleLogger;
using UnityClient;
using UnityClient.Common;

namespace UI.Menu.Score.Handlers {
	public class CharacterLockPopupHandler : Context, ISuccessor, IUpdatable {
		private readonly INetworkManager _networkManager;

		readonly Property<string> _privateClassNameProperty = new Property<string> ();
		readonly Property<int> _privateTierRequiredProperty = new Property<int> ();
		readonly Property<bool> _privateVisibleProperty = new Property<bool> ();

		public CharacterLockPopupHandler (INetworkManager networkManager) {
			_networkManager = networkManager;
		}

		public Property<string> ClassNameProperty {
			get { return _privateClassNameProperty; }
		}

		public string ClassName {
			get {
				return ClassNameProperty.GetValue ();
			}
			set {
				ClassNameProperty.SetValue (value, false);
			}
		}

		public Property<int> TierRequiredProperty {
			get { return _privateTierRequiredProperty; }
		}

		public int TierRequired {
			get {
				return TierRequiredProperty.GetValue ();
			}
			set {
				TierRequiredProperty.SetValue (value, false);
			}
		}

		public Property<bool> VisibleProperty {
			get { return _privateVisibleProperty; }
		}

		public bool Visible {
			get {
				return VisibleProperty.GetValue ();
			}
			set {
				VisibleProperty.SetValue (value, false);
			}
		}

		public void Start () {
			ClassName = _networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.Class.Name.ToLower ();
			// Looks up the tier of the level after the current one: at level 9, with level 10 in
			// tier 3 and NewTierMaxNr 2, the popup is shown.
			TierRequired = _networkManager.Client.Balance.SharedCharacter.GetClassNewTierNr (_networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.Level + 1);

			Logger.Log ("TierRequired = " + TierRequired + ", PlayerLevel = " + _networkManager.Client.User.DbEntity.Level + ", class level = " + _networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.Level);

			// An equal tier counts as unlocked, so only a strictly higher tier shows the popup.
			if (TierRequired > _networkManager.Client.User.DbEntity.SelectedCharacter.PublicInfo.NewTierMaxNr) {
				Visible = true;
			}
			else if (Successor != null) {
				Successor.Start ();
			}
		}

		/// <summary>
		/// Hides the popup and continues the chain that Start held back.
		/// </summary>
		public void ClosePopup () {
			Visible = false;
			if (Successor != null) {
				Successor.Start ();
			}
		}

		public void Update () {}

		public ISuccessor Successor {
			get;
			set;
		}
	}
}
