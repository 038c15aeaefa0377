/*
 * Master event with a character id, XP and tournament XP values, the resulting level, a level-up
 * flag and an IsAfterUserData flag.
 */
namespace QuaneRel.Events.Master
{
	public class CharacterOrUserXPChangedEvent : DataContract
	{
		[DataMember(Code = 0)]
		public int CharacterId { get; set; }

		[DataMember(Code = 1)]
		public int XP { get; set; }

		[DataMember(Code = 2)]
		public int TournamentXP { get; set; }

		[DataMember(Code = 3)]
		public bool LevelUp { get; set; }

		[DataMember(Code = 4)]
		public int Level { get; set; }

		[DataMember(Code = 5)]
		public bool IsAfterUserData { get; set; }
	}
}
