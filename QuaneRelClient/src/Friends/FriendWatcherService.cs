/*
 * Keeps the in-memory friend list current as Photon friend-status events arrive, and raises a
 * per-status event for the updated friend. TryHandleEvent maps six event codes to flag changes on
 * PublishedInfo. Entered, online and joined events are decoded as FriendStatusEvent; the opposite
 * three are decoded as a bare Int32 user id. Every path ends in UpdateFriend by id, which finds
 * the friend, stores an updated copy in the same slot and invokes the handler. Friends starts as
 * an empty array, so events that arrive before it is assigned only log.
 */
using ExitGames.Client.Photon;
using QuaneRel.Client.Friends;
using QuaneRel.Client.Guild;
using QuaneRel.Client.Serialization;
using static QuaneRel.Db.Model.Entities.User;
using QuaneRel.Events.Master;
using QuaneRel.Shared;

using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaneRel.Client.Friends
{
    /// <summary>
    /// Subscribed to friends events and keeps friend list updated in realtime.
    /// </summary>
    public class FriendWatcherService : IPhotonEventsHandler
    {
        public event EventHandlerEx<FriendInfoValue> Online;
        public event EventHandlerEx<FriendInfoValue> Offline;

        public event EventHandlerEx<FriendInfoValue> JoinedTeam;
        public event EventHandlerEx<FriendInfoValue> LeavedTeam;

        public event EventHandlerEx<FriendInfoValue> EnteredGame;
        public event EventHandlerEx<FriendInfoValue> LeavedGame;

        /// <summary>
        /// Returns false only for codes outside the six friend events. It returns true otherwise,
        /// even when the user id is not found in Friends.
        /// </summary>
        bool IPhotonEventsHandler.TryHandleEvent(EventData photonEvent)
        {
            switch ((EventCode)photonEvent.Code)
            {
                case EventCode.FriendEnteredGame:
                    UpdateFriendWithContract(photonEvent, x =>
                    {
                        x.IsInGame = true;
                        return x;
                    }, EnteredGame);
                    break;
                case EventCode.FriendLeavedGame:
                    UpdateFriend(photonEvent, x =>
                    {
                        x.IsInGame = false;
                        return x;
                    }, LeavedGame);
                    break;
                case EventCode.FriendOnline:
                    UpdateFriendWithContract(photonEvent, x =>
                    {
                        x.IsActive = true;
                        return x;
                    }, Online);
                    break;
                case EventCode.FriendOffline:
                    UpdateFriend(photonEvent, x =>
                    {
                        x.IsActive = false;
                        return x;
                    }, Offline);
                    break;
                case EventCode.FriendJoinedTeam:
                    UpdateFriendWithContract(photonEvent, x =>
                    {
                        x.IsWithTeam = true;
                        return x;
                    }, JoinedTeam);
                    break;
                case EventCode.FriendLeavedTeam:
                    UpdateFriend(photonEvent, x =>
                    {
                        x.IsWithTeam = false;
                        return x;
                    }, LeavedTeam);
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Per-update work is left empty; every friend change happens in response to an event.
        /// </summary>
        void IPhotonEventsHandler.HandleUpdate()
        {
        }

        /// <summary>
        /// Active and in-game are applied independently, so a friend who is both raises Online and
        /// then EnteredGame. Only when both are false is IsActive set to false and Offline raised;
        /// that branch leaves IsInGame as stored.
        /// </summary>
        internal void UpdateFriendOnlineStatus(PublishedInfo info)
        {
            if (info.IsActive)
            {
                UpdateFriend(info.Id, x =>
                {
                    x.IsActive = true;
                    return x;
                }, Online);
            }

            if (info.IsInGame)
            {
                UpdateFriend(info.Id, x =>
                {
                    x.IsInGame = true;
                    return x;
                }, EnteredGame);
            }

            if (!info.IsActive && !info.IsInGame)
            {
                UpdateFriend(info.Id, x =>
                {
                    x.IsActive = false;
                    return x;
                }, Offline);
            }
        }

        private void UpdateFriendWithContract(EventData photonEvent, Func<PublishedInfo, PublishedInfo> action, EventHandlerEx<FriendInfoValue> handler = null)
        {
            var friendStatusEvent = DataContract.Event<FriendStatusEvent>(photonEvent);
            UpdateFriend(friendStatusEvent.UserId, action, handler);
        }

        private void UpdateFriend(EventData photonEvent, Func<PublishedInfo, PublishedInfo> action, EventHandlerEx<FriendInfoValue> handler = null)
        {
            var int32event = DataContract.Event<GenericEvent<Int32>>(photonEvent);

            UpdateFriend(int32event.Value, action, handler);
        }

        private void UpdateFriend(int userId, Func<PublishedInfo, PublishedInfo> action, EventHandlerEx<FriendInfoValue> handler = null)
        {
            // Select pairs each item with its index so the updated struct can be written back in
            // place. The anonymous type is a reference type, so FirstOrDefault yields null when no
            // friend matches.
            var itemWithIndex = Friends
               .Select((x, i) => new { x, i })
               .FirstOrDefault(x => x.x.User.Id == userId);

            if (itemWithIndex != null)
            {
                // FriendInfoValue is a struct, so the updated copy must be stored back into the
                // list for the change to persist.
                var newItem = Friends[itemWithIndex.i].UpdateUser(action);
                Friends[itemWithIndex.i] = newItem;

                // Subscribers receive the updated value. A null handler or no subscribers means
                // nothing is raised.
                handler?.Invoke(this, newItem);
            }
            else
            {
                // An unknown id leaves the list unchanged and raises no event; it is only logged.
                Console.WriteLine("FriendWatcherService: User {0} is NOT contained in friend list but friend event has arrived. Ok for UserAddedBySystem event types or after friend's ban.", userId);
            }
        }

        internal IList<FriendInfoValue> Friends { get; set; } = new FriendInfoValue[0];
    }
}
