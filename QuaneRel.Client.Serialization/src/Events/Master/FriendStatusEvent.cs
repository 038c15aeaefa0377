/*
 * Master event pairing a user id with an optional friend event type, which is carried as a
 * nullable int code.
 */
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Events.Master
{
	public class FriendStatusEvent : DataContract
	{
		[DataMember(Code = 0)]
		public int UserId { get; set; }

		[DataMember(Code = 1, IsOptional = true)]
		public int? EventTypeCode { get; set; }

		public UserFriendEventType? EventType
		{
			// A null code maps to a null enum, and the setter maps null back; any other int is
			// cast without a range check.
			get { return EventTypeCode.HasValue ? (UserFriendEventType)EventTypeCode.Value : (UserFriendEventType?)null; }
			set
			{
				if (value.HasValue)
					EventTypeCode = (int)value.Value;
				else
					EventTypeCode = null;
			}
		}

		public FriendStatusEvent(int userId, UserFriendEventType? eventType)
		{
			UserId = userId;
			EventType = eventType;
		}

		public FriendStatusEvent()
		{
		}
	}
}
