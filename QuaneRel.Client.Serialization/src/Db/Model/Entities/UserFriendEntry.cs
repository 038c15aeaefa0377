/*
 * Records one entry in a user's friend list, linking two user ids with a timestamp and an entry
 * type. An event entry also carries an event type.
 */
using System;

using AqlaSerializer;

namespace QuaneRel.Db.Model.Entities
{
	[SerializableType(ModelId = 3), Serializable]
	public class UserFriendEntry
	{
		public UserFriendEntry(Int32 userId, Int32 linkedUserId, DateTime timestamp, UserFriendEntryType type)
		{
			Timestamp = timestamp;
			Type = type;
			LinkedUserId = linkedUserId;
			UserId = userId;
		}

		/// <summary>
		/// Chains to the main constructor with Type fixed to Event, then sets EventType; entries
		/// built any other way keep EventType null.
		/// </summary>
		public UserFriendEntry(Int32 userId, Int32 linkedUserId, DateTime timestamp, UserFriendEventType eventType) : this(userId, linkedUserId, timestamp, UserFriendEntryType.Event)
		{
			EventType = eventType;
		}


		public UserFriendEntry()
		{
		}

		public virtual int Id {get;set;}
		public virtual Int32? UserId {get;set;}
		public virtual Int32? LinkedUserId {get;set;}
		public virtual DateTime Timestamp {get;set;}
		public virtual UserFriendEntryType Type {get;set;}
		public virtual UserFriendEventType? EventType {get;set;}

		public override string ToString()
		{
			return $"id:{Id}, u:{UserId}, l:{LinkedUserId}, t:{Type}, et:{EventType}, ts:{Timestamp}";
		}
	}
}
