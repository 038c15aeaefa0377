/*
 * Immutable pairing of a friend's published info with the time they were added. UpdateUser returns
 * a new value that holds the transformed info and the same date.
 */
using static QuaneRel.Db.Model.Entities.User;
using System;

namespace QuaneRel.Client.Friends
{
    public struct FriendInfoValue
    {
        public DateTime DateAdded { get; }
        public PublishedInfo User { get; }

        internal FriendInfoValue UpdateUser(Func<PublishedInfo, PublishedInfo> action)
        {
            var user = User;
            user = action(user);
            return new FriendInfoValue(user, DateAdded);
        }

        public FriendInfoValue(PublishedInfo user, DateTime dateAdded)
        {
            DateAdded = dateAdded;
            User = user;
        }
    }
}
