/*
 * Tracks the current user's lobby invites, keyed by lobby Guid and exposed through Invites.
 * LobbyMyInviteAdded and LobbyMyInviteRemoved events add and remove invites, and a successful
 * accept or reject removes one locally; each change raises InviteAdded or InviteRemoved. Becoming
 * Authenticated on the master server empties the table and raises ClearedDuringInitialization
 * instead of per-invite events. AcceptInvite holds the shared BooleanCounter while its request is
 * pending.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using QuaneRel.Client.Guild;
using QuaneRel.Client.Serialization;
using QuaneRel.Common;
using QuaneRel.Events.Master;
using QuaneRel.MasterServer.LobbyMatchmaking.Core.Core;
using QuaneRel.Operations.Master;
using QuaneRel.Shared;
namespace QuaneRel.Client.LobbyMatchmaking
{
	public class UserInvitesService:IPhotonEventsHandler
	{
		private readonly QuaneRelClient _client;
		public RealReadOnlyCollection<LobbyInfoValue> Invites {get ; }
		private readonly Dictionary <Guid,LobbyInfoValue> _invites = new Dictionary<Guid, LobbyInfoValue> ();
	
		public event EventHandlerEx<EventArg<LobbyInfoValue>> InviteAdded;
		public event EventHandlerEx<InviteRemovedArgs> InviteRemoved;
		public event EventHandler ClearedDuringInitialization;
        private readonly BooleanCounter _isEnteringOrLeavingLobby;
		public UserInvitesService (BooleanCounter isEnteringOrLeavingLobby, QuaneRelClient client)
		{
		    if (client == null) throw new ArgumentNullException("client");
		    _client = client;
            _isEnteringOrLeavingLobby = isEnteringOrLeavingLobby;
            _client.OnStateChangedHandler += _client_OnStateChangedHandler;
		    Invites = new RealReadOnlyCollection<LobbyInfoValue>(_invites.Values);
		}
	
	    private void _client_OnStateChangedHandler(object sender, ValueChangedEventArgs<ClientState> e)
	    {
	        // Authenticating on any server other than the master leaves the invites untouched.
	        if (e.Value == ClientState.Authenticated && _client.Server == QuaneRelClient.ServerConnection.MasterServer)
	        {
	            _invites.Clear();
	            ClearedDuringInitialization?.Invoke(this, EventArgs.Empty);
	        }
	    }

	    public IOperationResult<bool> AcceptInvite (Guid lobbyGuid)
	    {
            // Remove runs in the callback whatever the return code, so each Add is paired with one
            // Remove once the response arrives.
            _isEnteringOrLeavingLobby.Add();
	        return _client
	            .RequestAsync(OperationCode.LobbyAcceptInvite, new LobbyByGuidRequest(lobbyGuid))
	            .Chain(x =>
	            {
	                _isEnteringOrLeavingLobby.Remove();
	                if (x.ReturnCode == ErrorCode.Ok)
	                {
	                    RemoveInvite(lobbyGuid);
	                    return true;
	                }

	                return false;
	            });
	    }

	    public IOperationResult<bool> RejectInvite (Guid lobbyGuid)
		{
		    return _client
		        .RequestAsync(OperationCode.LobbyRejectInvite, new LobbyByGuidRequest(lobbyGuid))
		        .Chain(x =>
		        {
		            if (x.ReturnCode == ErrorCode.Ok)
		            {
		                RemoveInvite(lobbyGuid);
		                return true;
		            }

		            return false;
		        });
		}

	    private void RemoveInvite(Guid lobbyGuid)
	    {
	        LobbyInfoValue lobby;
	        // TryGetValue fetches the lobby for the event before removal; WasRevoked is false
	        // because the user accepted or rejected the invite.
	        if (_invites.TryGetValue(lobbyGuid, out lobby) && _invites.Remove(lobbyGuid))
	        {
	            InviteRemoved?.Invoke(this, new InviteRemovedArgs(lobby,false));
	        }
	    }

	    public struct InviteRemovedArgs
	    {
	        public LobbyInfoValue Lobby { get; }
	        public bool WasRevoked { get; }

	        public InviteRemovedArgs(LobbyInfoValue lobby,bool wasRevoked)
	        {
	            Lobby = lobby;
	            WasRevoked = wasRevoked;
	        }
	    }
	
		bool IPhotonEventsHandler.TryHandleEvent(EventData photonEvent)
		{
			EventCode ec = (EventCode)photonEvent.Code;
			switch (ec)
			{
				case EventCode.LobbyMyInviteAdded:
				{
		            foreach (var p in DataContract.Event<LobbyInfoEvent>(photonEvent).Lobby)
			        {
			            // A Guid already present is skipped and raises no InviteAdded.
			            if (!_invites.ContainsKey(p.Value.Guid))
				        {
					        _invites.Add(p.Value.Guid,p.Value);
					        InviteAdded?.Invoke(this, new EventArg<LobbyInfoValue>(p.Value));
				        }
			        }
				}
				return true;
			    case EventCode.LobbyMyInviteRemoved:
			    {
			        foreach (var p in DataContract.Event<LobbyInfoEvent>(photonEvent).Lobby)
			        {
			            if (_invites.Remove(p.Value.Guid))
			            {
			                // WasRevoked is true, and the event carries the lobby from the event
			                // data, not the stored copy.
			                InviteRemoved?.Invoke(this, new InviteRemovedArgs(p.Value, true));
			            }
			        }
			    }
			        return true;
			}
			// Other codes return false so another handler can take them.
			return false;
		}
	
		void IPhotonEventsHandler.HandleUpdate()
		{
		}
	}
}
