/*
 * Keeps the client's copy of the lobby invite list in step with the server. The two request
 * methods only send add/remove or replace-all requests. The local dictionary changes only when a
 * LobbyUserInvitesListUpdated event reaches TryHandleEvent. That handler applies removals before
 * additions and raises InviteRemoved or InviteAdded for each entry that actually changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using QuaneRel.Client.Guild;
using QuaneRel.Client.Serialization;
using QuaneRel.Common;
using static QuaneRel.Db.Model.Entities.User;
using QuaneRel.Events.Master;
using QuaneRel.Operations.Master;
using QuaneRel.Shared;
#pragma warning disable 1591

namespace QuaneRel.Client.LobbyMatchmaking
{
    public class LobbyInvites : IPhotonEventsHandler
    {
        private readonly QuaneRelClient _client;

        public RealReadOnlyCollection<PublishedInfo> Invites { get; }

        /// <summary>
        /// Invites are keyed by the invited user's id, so an id is held at most once and repeated
        /// additions of it are ignored.
        /// </summary>
        private readonly Dictionary<int, PublishedInfo> _invites = new Dictionary<int, PublishedInfo>();

        public event EventHandlerEx<EventArg<PublishedInfo>> InviteAdded;
        public event EventHandlerEx<InviteRemovedArgs> InviteRemoved;

        /// <summary>
        /// A null client is rejected at once with ArgumentNullException.
        /// </summary>
        public LobbyInvites(QuaneRelClient client)
        {
            if (client == null)
                throw new ArgumentNullException("client");

            _client = client;
            Invites = new RealReadOnlyCollection<PublishedInfo>(_invites.Values);
        }

        /// <summary>
        /// Only sends the request; _invites is not touched here and changes only when the matching
        /// server event arrives in TryHandleEvent.
        /// </summary>
        public IOperationResult<bool> AddRemoveInvites(int[] addUserIds, int[] removeUserIds)
        {
            return _client.RequestAsync(OperationCode.LobbyAddRemoveInvites,
                new LobbyAddRemoveInvitesRequest(addUserIds, removeUserIds), false).ChainAsOkOrError();
        }

        public IOperationResult<bool> SetInvites(int[] userIds)
        {
            return _client.RequestAsync(OperationCode.LobbySetInvitedUsersList,
                new LobbySetInvitedUserListRequest(userIds), false).ChainAsOkOrError();
        }

        bool IPhotonEventsHandler.TryHandleEvent(EventData photonEvent)
        {
            var code = (EventCode) photonEvent.Code;
            switch (code)
            {
                case EventCode.LobbyUserInvitesListUpdated:
                {
                    var ev = photonEvent.Event<LobbyUserInvitesListUpdatedEvent>();
                    // A missing RemovedIds array is treated as no removals.
                    var removedIds = ev.RemovedIds ?? new int[0];

                    // On reinitialization, current invites missing from the added list are removed.
                    if (ev.IsReinitialize)
                        removedIds = removedIds.Concat(_invites.Values
                            .Where(x => ev.Added.All(xx => xx.Id != x.Id))
                            .Select(x => x.Id)).Distinct().ToArray();

                    // Example: holding 1, 2 and 3 and receiving a reinitialize with Added 2 and 4
                    // and no RemovedIds removes 1 and 3 here, then the loop below skips 2 and adds
                    // 4. Ids not held are skipped without an event. Every removal in one event
                    // reports the same IsRemovedRejectedByPlayer flag, including the ones derived
                    // from reinitialization.
                    foreach (var userId in removedIds)
                    {
                        PublishedInfo invite;
                        if (_invites.TryGetValue(userId, out invite))
                        {
                            _invites.Remove(invite.Id);
                            InviteRemoved?.Invoke(this,
                                new InviteRemovedArgs(invite, ev.IsRemovedRejectedByPlayer));
                        }
                    }
                    foreach (var publishedInfo in ev.Added)
                    {
                        var info = _client.ConfigureUserInfo(publishedInfo, false);
                        // An id already held keeps its existing info; the newer copy in the event
                        // is dropped and no event is raised for it.
                        if (!_invites.ContainsKey(info.Id))
                        {
                            _invites.Add(info.Id, info);
                            InviteAdded?.Invoke(this, new EventArg<PublishedInfo>(info));
                        }
                    }
                    return true;
                }
            }
            // Any other event code is reported as not handled by this class.
            return false;
        }

        void IPhotonEventsHandler.HandleUpdate()
        {
        }

        /// <summary>
        ///     Invite deletion informations.
        /// </summary>
        public struct InviteRemovedArgs
        {
            /// <summary>
            ///     Gets invite user's info.
            /// </summary>
            public PublishedInfo User { get; }

            /// <summary>
            ///     Indicates, the player declined the invite or invite was locally
            ///     removed for local state consistency.
            /// </summary>
            public bool RejectedByUser { get; }

            public InviteRemovedArgs(PublishedInfo user, bool rejectedByUser)
            {
                User = user;
                RejectedByUser = rejectedByUser;
            }
        }
    }
}
