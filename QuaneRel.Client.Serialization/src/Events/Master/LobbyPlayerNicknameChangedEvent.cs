/*
 * Master event pairing a user id with that user's new nickname string.
 */
namespace QuaneRel.Events.Master
{
	public class LobbyPlayerNicknameChangedEvent : DataContract
	{
		[DataMember(Code = 0)]
		public int UserId { get; set; }

		[DataMember(Code = 1)]
		public string Nickname { get; set; }

		public LobbyPlayerNicknameChangedEvent(int userId, string nickname)
		{
			UserId = userId;
			Nickname = nickname;
		}

		public LobbyPlayerNicknameChangedEvent()
		{
		}
	}
}
