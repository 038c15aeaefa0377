/*
 * Master event pairing a user id with the CharacterPublicInfoHolder of the character that user
 * selected in the lobby.
 */
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Events.Master
{
	public class LobbyPlayerCharacterSelectedEvent : DataContract
	{
		[DataMember(Code = 0)]
		public int UserId { get; set; }

		[DataMember(Code = 1)]
		public CharacterPublicInfoHolder Character { get; set; }

		public LobbyPlayerCharacterSelectedEvent(int userId, CharacterPublicInfoHolder character)
		{
			UserId = userId;
			Character = character;
		}

		public LobbyPlayerCharacterSelectedEvent()
		{
		}
	}
}
