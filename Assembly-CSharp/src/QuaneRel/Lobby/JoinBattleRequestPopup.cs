/*
 * Shows a popup for incoming lobby invites, one at a time. Configure hooks the invite service's
 * added and removed events and sets the caption. InitInvites queues the invites the service
 * already holds, and TryShowInvite walks that queue, dropping invites the service no longer lists
 * or that come while the player shares a lobby with others. ShowInvite stores the lobby guid and
 * makes the popup visible once the sender's user data arrives. AcceptInvite and RejectInvite then
 * act on that guid, and Dispose removes the event handlers that Configure added.
 */
using EZData;
using Ninject;
using QuaneRel.MasterServer.LobbyMatchmaking.Core.Core;
using QuaneRel.Shared;
using SimpleLogger;
using System;
using System.Collections.Generic;
using UnityClient;
using Context = EZData.Context;

namespace QuaneRel.Lobby
{
    public class JoinBattleRequestPopup : EZData.Context, IDisposable
    {
        /// <summary>
        /// Network client whose master service supplies the invites, the lobby state and user
        /// lookups.
        /// </summary>
        private readonly INetworkManager _networkManager;

        /// <summary>
        /// Guid of the invite being shown. ShowInvite sets it, and the accept and reject calls read
        /// it, including inside their async callbacks.
        /// </summary>
        private Guid _lobbyGuid;
        /// <summary>
        /// Pending invites in arrival order. The head stays queued while it is shown; a later
        /// TryShowInvite dequeues it only once the service stops listing it or the player is in a
        /// lobby with others.
        /// </summary>
        private Queue<LobbyInfoValue> _invitesQueue = new Queue<LobbyInfoValue>();

        public JoinBattleRequestPopup(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        public void Configure()
        {
            _networkManager.Client.MasterService.LobbyService.UserInvitesService.InviteAdded += InviteAdded;
            _networkManager.Client.MasterService.LobbyService.UserInvitesService.InviteRemoved += InviteRemoved;
            // Reads the player's nickname, so the client user must be loaded before Configure
            // runs.
            Caption = string.Format("Hey, {0}!\nYou've got a join battle request from:", _networkManager.Client.User.DbEntity.Nickname);
        }

        public void InitInvites()
        {
            // Queues every invite the service holds now, without checking what is already queued,
            // so duplicates are possible.
            foreach (var invite in _networkManager.Client.MasterService.LobbyService.UserInvitesService.Invites)
            {
                _invitesQueue.Enqueue(invite);
            }

            Logger.Log<JoinBattleRequestPopup>("InitInvites, invites count = " + _invitesQueue.Count);
        }

        public void TryShowInvite()
        {
            // While the popup is shown nothing else is considered; the queue waits for a later
            // call.
            if (Visible)
            {
                return;
            }

            if (_invitesQueue.Count == 0)
            {
                return;
            }

            Logger.Log<JoinBattleRequestPopup>("TryShowInvite, invitesQueue = " + _invitesQueue.Count);
            var firstInvite = _invitesQueue.Peek();

            // inviteListed is true while the service still lists the invite. inLobby is true while the
            // player is in a lobby.
            var inviteListed = _networkManager.Client.MasterService.LobbyService.UserInvitesService.Invites.Contains(firstInvite);
            var inLobby = _networkManager.Client.MasterService.LobbyService.CurrentLobby != null;
            // Example: in a lobby of four slots with one valid PlacedUser, OnlyMeInLobby is true
            // and the invite is shown; with two valid users it is dropped. An invite the service
            // no longer lists is dropped whether or not the player is in a lobby.
            if (!inviteListed || (inLobby && !OnlyMeInLobby))
            {
                Logger.Log<JoinBattleRequestPopup>("TryShowInvite, UserInvitesService contains invite  = " + inviteListed + " with guid " + firstInvite.Guid + ", from user " + firstInvite.CreatedByUserNickname + ", you are in lobby = " + inLobby);
                _invitesQueue.Dequeue();
                // Recurses on the new head, so stale invites are discarded one after another until
                // one can be shown or the queue is empty.
                TryShowInvite();
            }
            else
            {
                ShowInvite(firstInvite);
            }
        }

        /// <summary>
        /// Assumes CurrentLobby is non-null. Returns true when at most one slot has a valid
        /// PlacedUser.
        /// </summary>
        private bool OnlyMeInLobby
        {
            get
            {
                var occupied = 0;
                for (int i = 0; i < _networkManager.Client.MasterService.LobbyService.CurrentLobby.Slots.Slots.Count; i++)
                {
                    if (_networkManager.Client.MasterService.LobbyService.CurrentLobby.Slots.Slots[i].PlacedUser.IsValid)
                    {
                        occupied++;
                    }
                }

                // The player's own slot is counted too, so a lobby holding only the player passes.
                return occupied <= 1;
            }
        }

              private void ShowInvite(LobbyInfoValue invite)
        {
            // Stored before the user request returns, so the guid is set even if the lookup fails
            // and the popup never appears.
            _lobbyGuid = invite.Guid;
            Logger.Log<JoinBattleRequestPopup>("ShowInvite, lobby guid = " + _lobbyGuid + ", from user " + invite.CreatedByUserNickname);

            _networkManager.Client.MasterService.GetUser(invite.CreatedByUserId).OnReceived += res =>
            {
                // Only a valid user makes the popup visible. On failure it stays hidden and the
                // invite stays at the head of the queue.
                if (res.HasResult && res.Result.IsValid)
                {
                    SenderInfo.SetUser(res.Result);
                    Visible = true;
                }
                else
                {
                    Logger.Log<JoinBattleRequestPopup>(Logger.Level.Error, "Get user failed, cannot find user " + invite.CreatedByUserNickname);
                }
            };
        }

        private void InviteAdded(object sender, EventArg<LobbyInfoValue> args)
        {
            Logger.Log<JoinBattleRequestPopup>("InviteAdded, invite from " + args.Data.CreatedByUserNickname + ", lobby guid " + args.Data.Guid);
            // Queues the new invite behind any pending ones, then tries to show the head, which
            // may be an older invite.
            _invitesQueue.Enqueue(args);
            TryShowInvite();
        }

        private void InviteRemoved(object sender, Client.LobbyMatchmaking.UserInvitesService.InviteRemovedArgs args)
        {
            Logger.Log<JoinBattleRequestPopup>("InviteRemoved, invite from " + args.Lobby.CreatedByUserNickname + ", lobby guid " + args.Lobby.Guid);
            // Hides the popup on any removal without comparing the removed lobby with _lobbyGuid,
            // and leaves the queue untouched. Its head is dropped on the next TryShowInvite if the
            // service no longer lists it.
            Visible = false;
        }

        public void AcceptInvite()
        {
            Logger.Log<JoinBattleRequestPopup>("AcceptInvite");
            // A player already in a lobby must leave it first. The invite is accepted only after
            // the leave succeeds; a failed leave keeps the popup open.
            if (_networkManager.Client.MasterService.LobbyService.CurrentLobby != null)
            {
                _networkManager.Client.MasterService.LobbyService.LeaveLobby().OnReceived +=
                    res =>
                    {
                        if (res.HasResult && res.Result)
                        {
                            Logger.Log<JoinBattleRequestPopup>("Leave -> Leave lobby successfull");
                            InternalAcceptInvite();
                        }
                        else
                        {
                            Logger.Log<JoinBattleRequestPopup>(Logger.Level.Error, "Leave -> Leave lobby failed");
                        }
                    };
            }
            else
            {
                InternalAcceptInvite();
            }
            
        }

        private void InternalAcceptInvite()
        {
            Logger.Log<JoinBattleRequestPopup>("InternalAcceptInvite");
            _networkManager.Client.MasterService.LobbyService.UserInvitesService.AcceptInvite(_lobbyGuid).OnReceived +=
           res =>
           {
               if (res.HasResult && res.Result)
               {
                   Logger.Log<JoinBattleRequestPopup>("InternalAcceptInvite, lobby guid = " + _lobbyGuid + ", successfull");
               }
               else
               {
                   Logger.Log<JoinBattleRequestPopup>(Logger.Level.Error, "InternalAcceptInvite,  lobby guid = " + _lobbyGuid + ", failed");
               }

               // Hides the popup whether the accept succeeded or failed.
               Visible = false;
           };
        }

        public void RejectInvite()
        {
            Logger.Log<JoinBattleRequestPopup>("RejectInvite");
            // Rejects the invite stored by ShowInvite, and hides the popup once the reply arrives,
            // whatever its outcome.
            _networkManager.Client.MasterService.LobbyService.UserInvitesService.RejectInvite(_lobbyGuid).OnReceived +=
            res =>
            {
                if (res.HasResult && res.Result)
                {
                    Logger.Log<JoinBattleRequestPopup>("RejectInvite, lobby guid = " + _lobbyGuid + ", successfull");
                    TryShowInvite();
                }
                else
                {
                    Logger.Log<JoinBattleRequestPopup>(Logger.Level.Error, "RejectInvite, lobby guid = " + _lobbyGuid + ", failed");
                }

                Visible = false;
            };
        }

        #region IDisposable
        public void Dispose()
        {
            // Removes the handlers added in Configure, so the service stops calling this popup
            // once it is no longer used.
            _networkManager.Client.MasterService.LobbyService.UserInvitesService.InviteAdded -= InviteAdded;
            _networkManager.Client.MasterService.LobbyService.UserInvitesService.InviteRemoved -= InviteRemoved;
        }
        #endregion

        #region Visible
        private readonly EZData.Property<bool> _privateVisibleProperty = new EZData.Property<bool>();
        public EZData.Property<bool> VisibleProperty
        {
            get { return this._privateVisibleProperty; }
        }
        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }
        #endregion

        #region Caption
        private readonly EZData.Property<string> _privateCaptionProperty = new EZData.Property<string>();
        public EZData.Property<string> CaptionProperty
        {
            get { return this._privateCaptionProperty; }
        }
        public string Caption
        {
            get { return CaptionProperty.GetValue(); }
            set { CaptionProperty.SetValue(value); }
        }
        #endregion

        #region UserInfo
        /// <summary>
        /// Holds the sender's user info shown in the popup; it stays null until SenderInfo is set.
        /// </summary>
        public readonly EZData.VariableContext<UserInfoContext> SenderInfoEzVariableContext = new EZData.VariableContext<UserInfoContext>(null);
        /// <summary>
        /// Ninject fills SenderInfo on injection. ShowInvite writes the sender into it, so it must
        /// be set before an invite is shown.
        /// </summary>
        [Inject]
        public UserInfoContext SenderInfo
        {
            get { return SenderInfoEzVariableContext.Value; }
            set { SenderInfoEzVariableContext.Value = value; }
        }
        #endregion
    }
}
