/*
 * Serves as the bindable view model for one lobby team slot, which can show a placed player, an
 * invited user or an empty seat. Configure, ConfigureAsInvited and ConfigureAsEmpty set the shared
 * state (_lobbySlot, local and host ids, the host flag). Empty, the PlayerState setter and the
 * kick/leave checks all read that state, so it must be assigned before those members run.
 * KickOrLeave dispatches either to a leave request, for a non-host local player in their own slot,
 * or to a kick request, for the host acting on another player. Each path shows a confirmation
 * popup and sends the request to the lobby service only when the user confirms.
 */
using System;
using System.Linq;
using EZData;
using QuaneRel;
using QuaneRel.Client.LobbyMatchmaking;
using QuaneRel.MasterServer.LobbyMatchmaking.Core.Slots;
using static QuaneRel.Db.Model.Entities.User;
using SimpleLogger;
using UnityClient;
using UnityClient.UI;

namespace QuaneRel.Lobby
{
	public class PlayerSlot : EZData.Context
	{
		private readonly Property<string> _privateClassIconProperty = new Property<string> ();

		private Db.Model.Entities.User.PublishedInfo _userInfo;

		private readonly Property<int> _privatePlayerStatProperty = new Property<int> ();

		private readonly Property<bool> _privateKickOrLeaveAvailableProperty = new Property<bool> ();

		/// <summary>
		/// Starts false, so the add-friend control stays hidden until a Configure call decides
		/// otherwise.
		/// </summary>
		private readonly Property<bool> _privateAddFriendAvailableProperty = new Property<bool> (false);

		private readonly Property<float> _privateOpacityProperty = new Property<float> (1);

		private readonly Property<string> _privateNicknameProperty = new Property<string> ();

		private readonly INetworkManager _networkManager;
		private readonly DialogPopup _dialogPopup;
		private readonly IWindowsHandler _windowsHandler;

		/// <summary>
		/// Set from the ids in Configure, but ConfigureAsInvited forces it to false.
		/// </summary>
		private bool _localPlayerIsHost;

		private LobbySlot _lobbySlot;

		private int _localPlayerId;
		private int _hostId;

		/// <summary>
		/// Kept only when the configured slot holds the local player, and called only after the
		/// server confirms a successful leave.
		/// </summary>
		private Action _leaveLocalPlayerAction;

		public PlayerSlot (INetworkManager networkManager, DialogPopup dialogPopup, IWindowsHandler windowsHandler)
		{
			_networkManager = networkManager;
			_dialogPopup = dialogPopup;
			_windowsHandler = windowsHandler;
		}

		public Db.Model.Entities.User.PublishedInfo UserInfo
		{
			get { return _userInfo; }
		}

		/// <summary>
		/// _lobbySlot is assigned first because Empty, SetUser's log and the PlayerState setter all
		/// read it.
		/// </summary>
		public void Configure (LobbySlot lobbySlot, int localPlayerId, int hostId, Action leaveLocalPlayerAction = null)
		{
			_lobbySlot = lobbySlot;

			_localPlayerId = localPlayerId;
			_hostId = hostId;
			_localPlayerIsHost = _localPlayerId == hostId;

			Logger.Log<PlayerSlot> ("Configure -> Empty = " + Empty);

			if (!Empty)
			{
				AddFriendAvailable = false;
				SetUser (_lobbySlot.PlacedUser);
				// The callback is dropped for other players' slots, so leaving only ever notifies
				// the owner of the local slot.
				_leaveLocalPlayerAction = _lobbySlot.PlacedUser.Id != localPlayerId ? null : leaveLocalPlayerAction;
			}
			else
			{
				// An empty slot offers add-friend only to the host, and it returns before any
				// kick/leave flag is recomputed.
				AddFriendAvailable = _localPlayerIsHost;

				Logger.Log<PlayerSlot> ("Configure -> AddFriendAvailable = " + AddFriendAvailable);

				PlayerState = -1;
				_leaveLocalPlayerAction = null;
				return;
			}

			// Goes through the setter, which replaces the state with None when the slot holds the
			// host and the state is not Ready.
			PlayerState = (int)_lobbySlot.PlayerState;

			// The two checks mirror TryLeave and TryKickPlayer. For example, with local id 5, host
			// 5 and placed user 7, the first check is false and the second is true, so the host
			// may kick.
			KickOrLeaveAvailable = _lobbySlot.PlacedUser.IsValid && _lobbySlot.PlacedUser.Id == _localPlayerId && !_localPlayerIsHost;


			if (!KickOrLeaveAvailable) {
				KickOrLeaveAvailable = _lobbySlot.PlacedUser.IsValid && _lobbySlot.PlacedUser.Id != _localPlayerId && _localPlayerIsHost;
			}

			Logger.Log<PlayerSlot>("KickOrLeaveAvailable = " + KickOrLeaveAvailable + ", player state = " + PlayerState);
		}

		public void ConfigureAsInvited (Db.Model.Entities.User.PublishedInfo invitee, int localPlayerId, int hostId)
		{
			// Logs the values from before this call, because nothing has been updated yet.
			Logger.Log<PlayerSlot>("ConfigureAsInvited = " + KickOrLeaveAvailable + ", player state = " + PlayerState);

			// Nulling the slot first makes Empty true, so the PlayerState setter stores Invited
			// and dims the slot to 0.4. KickOrLeave then does nothing for invited slots.
			_lobbySlot = null;

			_localPlayerId = localPlayerId;
			_hostId = hostId;

			PlayerState = (int)SlotPlayerState.Invited;
			SetUser(invitee);

			AddFriendAvailable = false;

			KickOrLeaveAvailable = false;

			_localPlayerIsHost = false;
		}

		/// <summary>
		/// Unlike Configure's empty branch, this enables add-friend whatever the host status. It
		/// leaves the nickname, icon and KickOrLeaveAvailable as they were.
		/// </summary>
		public void ConfigureAsEmpty ()
		{
			Logger.Log<PlayerSlot>("ConfigureAsEmpty");

			_lobbySlot = null;

			PlayerState = -1;
			AddFriendAvailable = true;
		}

		public void SetUser (Db.Model.Entities.User.PublishedInfo userInfo)
		{
			_userInfo = userInfo;
			Nickname = _userInfo.Nickname;

			// The icon name is the numeric class id as text.
			ClassIcon = _userInfo.SelectedCharacter.ClassId.ToString();

			if (_lobbySlot != null)
			{
				Logger.Log<PlayerSlot>("SetUser " + _userInfo.Nickname + ", character " + _userInfo.SelectedCharacter.Class.Name + " in  slot " + _lobbySlot.Index +
				                       ", state = " + _lobbySlot.PlayerState + ", " + (int)_lobbySlot.PlayerState);
			}
			else
			{
				Logger.Log<PlayerSlot>("SetUser " + _userInfo.Nickname + ", character " + _userInfo.SelectedCharacter.Class.Name);
			}
		}

		public void AddFriend()
		{
			_windowsHandler.ShowWindowByName (WindowType.BattleInvites, true);
			Logger.Log<PlayerSlot>("AddFiend button");
		}

		/// <summary>
		/// The Empty guard also keeps TryLeave and TryKickPlayer from reading a null _lobbySlot.
		/// The two conditions differ on whether the placed id equals the local id, so at most one
		/// can succeed.
		/// </summary>
		public void KickOrLeave ()
		{
			if (Empty) return;

			if (!TryLeave())
			{
				TryKickPlayer();
			}
		}

		private bool TryLeave ()
		{
			var canLeave = _lobbySlot.PlacedUser.IsValid && _lobbySlot.PlacedUser.Id == _localPlayerId && !_localPlayerIsHost;
			Logger.Log<PlayerSlot>("TryLeave, IsValid = " + _lobbySlot.PlacedUser.IsValid + ", user in slot id = " + _lobbySlot.PlacedUser.Id +
			                       ", _localPlayerId = " + _localPlayerId + ", _localPlayerIsHost = " + _localPlayerIsHost + ", can leave = " + canLeave);

			if (!canLeave) return false;

			// The request is sent only from the confirm callback, not when the popup is shown.
			_dialogPopup.Init(delegate
			{
				// The reply arrives asynchronously, and success requires both HasResult and a true
				// Result.
				_networkManager.Client.MasterService.LobbyService.LeaveLobby().OnReceived += delegate(IOperationResult<bool> res)
				{
					if (res.HasResult && res.Result)
					{
						Logger.Log<PlayerSlot>("Leave -> successfull");

						if (_leaveLocalPlayerAction != null)
						{
							_leaveLocalPlayerAction();
						}
					}
					else
					{
						Logger.Log<PlayerSlot>(Logger.Level.Error, "Leave -> failed");
					}
				};

				return true;
			}, DialogPopup.ButtonColor.RED);


			_dialogPopup.Show("Leave the team", "You are going to leave the team. Continue?");

			// Returns true once the popup is shown, whatever the later outcome, so KickOrLeave
			// does not also try a kick.
			return true;
		}

		private bool TryKickPlayer()
		{
			var canKick = _lobbySlot.PlacedUser.IsValid &&
			              _lobbySlot.PlacedUser.Id != _localPlayerId &&
			              _localPlayerIsHost;

			Logger.Log<PlayerSlot>("TryKickPlayer " + _lobbySlot.PlacedUser.Nickname + ", can kick = " + canKick);

			if (!canKick) return false;

			// Copied into a local so the callback uses the id from click time even if SetUser
			// changes _userInfo before confirmation. The failure log still reads _userInfo when
			// the reply arrives.
			var kickID = _userInfo.Id;

			_dialogPopup.Init(delegate
			{
				_networkManager.Client.MasterService.LobbyService.CurrentLobby.Slots.KickPlayer(kickID).OnReceived += delegate(IOperationResult<bool> res)
				{
					if (res.HasResult && res.Result)
					{
						// Passes the kicked id in the second array, with an empty first array, to
						// AddRemoveInvites after a confirmed kick.
						_networkManager.Client.MasterService.LobbyService.CurrentLobby.Invites.AddRemoveInvites(new int[0], new int[] { kickID });
					}
					else
					{
						Logger.Log<PlayerSlot>(Logger.Level.Error, "Kick player " + _userInfo.Nickname + " failed");
					}
				};

				return true;
			}, DialogPopup.ButtonColor.RED);

            _dialogPopup.Show("Kick <color=#F6E753FF>" + _lobbySlot.PlacedUser.Nickname + "</color>?",
				"The player will be removed from the team mates");

			return true;
		}

		private void ClearSlot()
		{
			PlayerState = -1;
		}

		/// <summary>
		/// True for a missing slot or for a slot whose placed user is not valid.
		/// </summary>
		public bool Empty
		{
			get { return _lobbySlot == null || !_lobbySlot.PlacedUser.IsValid; }
		}

		public Property<string> ClassIconProperty
		{
			get { return _privateClassIconProperty; }
		}

		public string ClassIcon {
			get { return ClassIconProperty.GetValue (); }
			set { ClassIconProperty.SetValue(value); }
		}
		public Property<int> PlayerStateProperty {
			get { return _privatePlayerStatProperty; }
		}

		public int PlayerState {
			get { return _privatePlayerStatProperty.GetValue (); }
			set
			{
				// For example, a host slot given Invited stores None at full opacity. A non-host
				// slot given Invited stores Invited at 0.4. An empty slot given -1 stores -1 at
				// opacity 1.
				if (!Empty && _lobbySlot.PlacedUser.Id == _hostId && value != (int)SlotPlayerState.Ready)
				{
					_privatePlayerStatProperty.SetValue((int)SlotPlayerState.None);
					Opacity = 1f;
				}
				else
				{
					_privatePlayerStatProperty.SetValue(value);
					Opacity = value != (int)SlotPlayerState.Invited ? 1f : 0.4f;
				}
			}
		}
		public Property<bool> KickOrLeaveAvailableProperty {
			get { return _privateKickOrLeaveAvailableProperty; }
		}

		public bool KickOrLeaveAvailable {
			get { return KickOrLeaveAvailableProperty.GetValue (); }
			set { KickOrLeaveAvailableProperty.SetValue(value); }
		}
		public Property<bool> AddFriendAvailableProperty
		{
			get { return _privateAddFriendAvailableProperty; }
		}

		public bool AddFriendAvailable
		{
			get { return AddFriendAvailableProperty.GetValue(); }
			set { AddFriendAvailableProperty.SetValue(value); }
		}

		public Property<float> OpacityProperty {
			get { return _privateOpacityProperty; }
		}

		public float Opacity {
			get { return OpacityProperty.GetValue (); }
			set { OpacityProperty.SetValue(value); }
		}
		public Property<string> NicknameProperty {
			get { return _privateNicknameProperty; }
		}

		public string Nickname {
			get { return NicknameProperty.GetValue (); }
			set { NicknameProperty.SetValue(value); }
		}
	}
}
