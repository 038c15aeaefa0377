using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Events.Master
{
	/// <summary>
	/// Master event wrapping a UserFriendEntry, with optional published info about the target user
	/// that the constructor leaves unset.
	/// </summary>
	public class UserFriendEventEvent : DataContract
	{
		[DataMember(Code = 0)]
		public UserFriendEntry Event { get; set; }

		[DataMember(Code = 1, IsOptional = true)]
		public User.PublishedInfo? TargetUserInfo { get; set; }

		public UserFriendEventEvent()
		{
		}

		public UserFriendEventEvent(UserFriendEntry @event)
		{
			Event = @event;
		}
	}
}
