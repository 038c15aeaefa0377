/*
 * Keeps the client's local lists of friends, incoming and outgoing friend invites and banned users
 * in step with the server. Each master authenticate response rebuilds the lists. When the client
 * next reports Authenticated, friend events stored on the user entity are replayed and then
 * cleared. Live FriendEvent events take the same HandleEvent path, which edits the lists and
 * raises the matching public event, and all other events go to FriendWatcher. The public request
 * methods edit the lists themselves, and only when the server returns Ok.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using QuaneRel.Client.Guild;
using QuaneRel.Client.Serialization;
using QuaneRel.Common;
using QuaneRel.Db.Model.Entities;
using static QuaneRel.Db.Model.Entities.User;
using QuaneRel.Events.Master;
using QuaneRel.Operations.Master;
using QuaneRel.Shared;
namespace QuaneRel.Client.Friends
{
	public class FriendService : IPhotonEventsHandler
	{
		private readonly QuaneRelClient _client;
		/// <summary>
		/// These four properties are read-only wrappers over the private lists below, so later Adds
		/// and Removes on those lists show through them; they are null until the first authenticate
		/// response is processed.
		/// </summary>
		public ICollection <FriendInfoValue> Friends { get; private set; }
		public ICollection <PublishedInfo> IncomingInvites { get; private set; }
		public ICollection <PublishedInfo> OutgoingInvites { get; private set; }
		public ICollection <PublishedInfo> BannedUsers { get; private set; }
	
	    public FriendWatcherService FriendWatcher { get; } = new FriendWatcherService();
	
		public event EventHandlerEx <FriendInfoValue> UserAcceptedMyInvite;
		public event EventHandlerEx <PublishedInfo> UserCancelledInvitingMe;
		public event EventHandlerEx <PublishedInfo> UserInvitedMe;
		public event EventHandlerEx <PublishedInfo> UserDeclinedMyInvite;
		public event EventHandlerEx <FriendInfoValue> UserUnfriendedMe;
	
		private List <FriendInfoValue> _friends;
		private List <PublishedInfo> _incomingInvites;
		private List <PublishedInfo> _outgoingInvites;
		private List <PublishedInfo> _outgoingBans;
	    /// <summary>
	    /// The deferred replay compares against this by reference to tell whether its response is
	    /// still the newest one.
	    /// </summary>
	    private AuthenticateResponse _lastAuthResponse;
	
		public FriendService (QuaneRelClient client)
		{
			_client = client;
			_client.MasterService.OnProcessingMasterAuthenticateResponse += MasterService_OnProcessingMasterAuthenticateResponse;
		}
	
		private void MasterService_OnProcessingMasterAuthenticateResponse (QuaneRelClient sender, AuthenticateResponse args)
		{
			Db.Model.Services.StaticDataService staticData = _client.StaticData;
			System.Func<PublishedInfo, PublishedInfo> configureUser = x => _client.ConfigureUserInfo(x, true);

		    // Each line keeps the mutable list in a private field and publishes a read-only
		    // wrapper over that same list.
		    Friends = (_friends = args.FriendInfos.Select(configureUser).Select(MakeFriendInfo).ToList()).AsReadOnly();
            // FriendWatcher is handed the freshly built _friends list, and this is repeated on
            // every authenticate response.
            FriendWatcher.Friends = _friends;
		    IncomingInvites = (_incomingInvites = args.FriendsIncomingInvitesInfos.Select(configureUser).ToList()).AsReadOnly();
			OutgoingInvites = (_outgoingInvites = args.FriendsOutgoingInvitesInfos.Select(configureUser).ToList()).AsReadOnly();
			BannedUsers = (_outgoingBans = args.FriendOutogingBanInfos.Select(configureUser).ToList()).AsReadOnly();

            _lastAuthResponse = args;
		    // The handler unsubscribes on the first state change of any value, so the replay runs
		    // at most once per response. It runs only if that change is to Authenticated and no
		    // newer response has arrived. Example: responses A and B arrive before the state
		    // changes; both handlers fire, A's fails the ReferenceEquals check and only B replays.
		    EventHandler<ValueChangedEventArgs<ClientState>> handler = null;
		    handler = (s, e) =>
		    {
                _client.OnStateChangedHandler -= handler;
		        if (e.Value == ClientState.Authenticated && ReferenceEquals(_lastAuthResponse,args))
		        {
		            ProcessEntityEvents();
		        }
		    };
		    _client.OnStateChangedHandler += handler;
		}

	    /// <summary>
	    /// Replays stored friend events in ascending Id order, skipping ban and unban events, then
	    /// empties the stored set so they are not replayed again.
	    /// </summary>
	    private void ProcessEntityEvents()
	    {
	        // ToDictionary throws if the incoming invite infos contain the same Id twice.
	        var users = _lastAuthResponse.FriendsIncomingInvitesInfos.ToDictionary(x => x.Id);
	        foreach (UserFriendEntry e in _client.User.DbEntity.FriendEvents.OrderBy(x => x.Id).ToArray())
	        {
	            PublishedInfo info;
	            if (e.EventType != UserFriendEventType.UserBannedMe &&
	                e.EventType != UserFriendEventType.UserUnbannedMe)
	            {
	                info = default(PublishedInfo);
	                if (e.EventType == UserFriendEventType.UserInvitedMe)
	                {
	                    // LinkedUserId.Value throws if the entry has no linked user.
	                    if (!users.TryGetValue(e.LinkedUserId.Value, out info))
	                    {
	                        // When the inviter is not in the response, a PublishedInfo carrying
	                        // only the Id is built and then configured.
	                        info = new PublishedInfo {Id = e.LinkedUserId.Value};
	                    }
	                    info = _client.ConfigureUserInfo(info, false);
	                }
	                HandleEvent(e, info);
	            }
	        }

	        _client.User.DbEntity.FriendEvents.Clear();
	    }

	    private FriendInfoValue MakeFriendInfo (PublishedInfo user)
		{
			// Takes the timestamp of the first stored friend entry linked to this user; if there
			// is no entry or its Timestamp is null, server time now is used.
			DateTime friendsSince = _client.User .DbEntity.Friends.FirstOrDefault(x => x.LinkedUserId.Value == user.Id)?.Timestamp?? _client.ServerUtcNow;
			return new FriendInfoValue(user, friendsSince);
		}
	
		/// <summary>
		/// FriendEvent is consumed here and reported as handled; any other code is passed to
		/// FriendWatcher and its answer returned.
		/// </summary>
		bool IPhotonEventsHandler.TryHandleEvent (EventData photonEvent)
		{
			EventCode ec = (EventCode)photonEvent.Code;
			switch (ec)
			{
				case EventCode.FriendEvent:
				{
					UserFriendEventEvent ev = DataContract.Event <UserFriendEventEvent>(photonEvent);
					// A missing TargetUserInfo becomes a default PublishedInfo, and a
					// UserInvitedMe event then throws on it below.
					PublishedInfo info = _client.ConfigureUserInfo(ev.TargetUserInfo.GetValueOrDefault(), false);

					HandleEvent(ev.Event, info);
				}
					break;
				default:
					return ((IPhotonEventsHandler)FriendWatcher).TryHandleEvent(photonEvent);
			}
			return true;
		}
	
		void IPhotonEventsHandler.HandleUpdate ()
		{
		}
	
		/// <summary>
		/// Event types not listed, such as ban events, change nothing.
		/// </summary>
		private void HandleEvent (UserFriendEntry ev, PublishedInfo info)
		{
			switch (ev.EventType.Value)
			{
				case UserFriendEventType.UserInvitedMe:
				if (!info.IsValid)throw new InvalidOperationException("Should have info");
					_incomingInvites.Add(info);
					UserInvitedMe?.Invoke(this, info);
					break;
				case UserFriendEventType.UserAcceptedMyInvite:
				{
					// The new friend is built from the stored outgoing invite, not from the
					// event's info; with no matching invite the default result is not valid, so
					// nothing is added or raised.
					PublishedInfo removed = _outgoingInvites.GetAndRemoveFirstOrDefault(x => x.Id == ev.LinkedUserId);
					if (removed.IsValid)
					{
						FriendInfoValue newFriend = AddFriend(removed);
						UserAcceptedMyInvite?.Invoke(this, newFriend);
					}
				}
				break;
				case UserFriendEventType.UserCancelledInvitingMe:
				{
					PublishedInfo removed = _incomingInvites.GetAndRemoveFirstOrDefault(x => x.Id == ev.LinkedUserId);
					if (removed.IsValid)
					{
						UserCancelledInvitingMe?.Invoke(this, removed);
					}
				}
				break;
				case UserFriendEventType.UserDeclinedMyInvite:
				{
					PublishedInfo removed = _outgoingInvites.GetAndRemoveFirstOrDefault(x => x.Id == ev.LinkedUserId);
					if (removed.IsValid)
					{
						UserDeclinedMyInvite?.Invoke(this, removed);
					}
				}
				break;
				case UserFriendEventType.UserRemovedMe:
				{
					// The friend is dropped from both the local list and the entity's Friends set,
					// but UserUnfriendedMe is raised only if a local friend was found.
					FriendInfoValue removed = _friends.GetAndRemoveFirstOrDefault(x => x.User.Id == ev.LinkedUserId);
					_client.User.DbEntity.Friends.RemoveWhere(x => x.LinkedUserId == ev.LinkedUserId);;
					PublishedInfo userInfo = removed.User;
					if (userInfo.IsValid)
					{
						UserUnfriendedMe?.Invoke(this, removed);
					}
				}
				break;
				case UserFriendEventType.UserAddedBySystem:
				case UserFriendEventType.UserAddedBySystemOffline:
                    // A user added by the system, online or offline, goes through AddFriend before its
                    // online status is updated.
                    AddFriend(info);
				    FriendWatcher.UpdateFriendOnlineStatus(info);
				break;
			}
		}
	
		private void RemoveFriend (int userId)
		{
			_friends.RemoveWhere(y => y.User.Id == userId);
			_client.User.DbEntity.Friends.RemoveWhere(y => y.LinkedUserId == userId);
		}
	
		/// <summary>
		/// Returns false and leaves local state unchanged on any non-Ok return code.
		/// </summary>
		public IOperationResult<bool> Unfriend (int userId)
		{
			return _client
				.RequestAsync(OperationCode.FriendsRemoveFriend, new GenericRequest<int>(userId))
				.Chain(x =>
				{
					if (x.ReturnCode == ErrorCode.Ok)
					{
						RemoveFriend(userId);
						return true;
					}

					return false;
				});
		}
	
		/// <summary>
		/// On Ok, the server's PublishedInfo reply is configured and appended to the outgoing
		/// invites.
		/// </summary>
		public IOperationResult<bool> SendInvite (int userId)
		{
			return _client
				.RequestAsync(OperationCode.FriendsSendInvite, new GenericRequest<int>(userId))
				.Chain(r => HandleGenericAddResponse(userId, r, _outgoingInvites));
		}
	
		public IOperationResult<bool> CancelInvite (int userId)
		{
			return _client
				.RequestAsync(OperationCode.FriendsCancelInvite, new GenericRequest<int>(userId))
                .Chain(r => HandleGenericRemoveResponse(userId, r, _outgoingInvites));
		}
	
		public IOperationResult<bool> AcceptInvite (int userId)
		{
			return _client
				.RequestAsync(OperationCode.FriendsAcceptInvite, new GenericRequest<int>(userId))
				.Chain(x =>
				{
					if (x.ReturnCode == ErrorCode.Ok)
					{
						// AddFriend also removes any invite entries for this user from both lists.
						PublishedInfo response = _client.ConfigureUserInfo(DataContract.Response<GenericResponse<PublishedInfo>> (x.Parameters).Data, false);
						AddFriend(response);
						return true;
					}

					return false;
				});
		}
	
		public IOperationResult<bool> DeclineInvite (int userId)
		{
			return _client
				.RequestAsync(OperationCode.FriendsDeclineInvite, new GenericRequest<int>(userId))
                .Chain(r => HandleGenericRemoveResponse(userId, r, _incomingInvites));
		}

	    public IOperationResult<bool> BanInviter (int userId)
		{
			return _client
				.RequestAsync(OperationCode.FriendsBanInviter, new GenericRequest<int>(userId))
				.Chain(r => {
					// Only RemoveFriend depends on the if; the return runs for every code, and
					// HandleGenericAddResponse checks Ok again before appending to the ban list.
					if(r.ReturnCode == ErrorCode.Ok)
						RemoveFriend(userId); return HandleGenericAddResponse(userId, r, _outgoingBans); });
		}
	
	    public IOperationResult<bool> UnbanInviter(int userId)
	    {
	        return _client
                .RequestAsync(OperationCode.FriendsUnbanInviter, new GenericRequest<int>(userId))
					.Chain(r => HandleGenericRemoveResponse(userId, r, _outgoingBans));
	    }

	    /// <summary>
	    /// Drops the user from both invite lists, records a new friend entry stamped with server
	    /// time, and appends the friend info. MakeFriendInfo runs after the entry is added, so it
	    /// finds a timestamp unless an older entry for the user comes first.
	    /// </summary>
	    private FriendInfoValue AddFriend (PublishedInfo u)
		{
			int userId = u.Id;
			_incomingInvites.RemoveWhere(y => y.Id == userId);
			_outgoingInvites.RemoveWhere(y => y.Id == userId);
			_client.User.DbEntity.Friends.Add(new UserFriendEntry(_client.User.Id, userId, _client.ServerUtcNow, UserFriendEntryType.Friend));

			FriendInfoValue fi = MakeFriendInfo(u);
			_friends.Add(fi);

			return fi;
		}
		
	    /// <summary>
	    /// Shared by cancel, decline and unban: on Ok every entry with the user's Id is removed
	    /// from the given list.
	    /// </summary>
	    private bool HandleGenericRemoveResponse(int userId, OperationResponse r, List<PublishedInfo> list)
	    {
	        if (r.ReturnCode == ErrorCode.Ok)
	        {
	            list.RemoveWhere(y => y.Id == userId);
	            return true;
	        }

	        return false;
	    }

	    /// <summary>
	    /// Shared by invite and ban: on Ok the PublishedInfo in the response, not the requested Id,
	    /// is added.
	    /// </summary>
	    private bool HandleGenericAddResponse(int userId, OperationResponse r, List<PublishedInfo> list)
	    {
	        if (r.ReturnCode == ErrorCode.Ok)
	        {
	            PublishedInfo info = _client.ConfigureUserInfo(DataContract.Response<GenericResponse<PublishedInfo>>(r.Parameters).Data, false);
	            list.Add(info);
	            return true;
	        }

	        return false;
	    }
    }
}
