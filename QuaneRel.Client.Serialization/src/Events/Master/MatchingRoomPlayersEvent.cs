/*
 * Master event listing the players of a matching room. Each Element holds user info, class id,
 * player and character levels, country, nickname, team and room slot.
 */
using AqlaSerializer;
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Events.Master
{
	public class MatchingRoomPlayersEvent : DataContract
	{
		[SerializableType(ModelId = AModelId.Client)]
		public class Element
		{
			public User.PublishedInfo User { get; set; }
			public int ClassId { get; set; }
			public int PlayerLevel { get; set; }
			public int CharacterLevel { get; set; }
			public string Country { get; set; }
			public string Nickname { get; set; }
			public byte Team { get; set; }
			public byte RoomSlot { get; set; }

			/// <summary>
			/// Returns Nickname when User is not valid; otherwise it delegates to User's own
			/// ToString.
			/// </summary>
			public override string ToString()
			{
				if (!User.IsValid)
					return Nickname;
				else
					return User.ToString();
			}
		}

		[DataMember(Code = 0)]
		public Element[] Players { get; set; }

		public MatchingRoomPlayersEvent(Element[] players)
		{
			Players = players;
		}

		public MatchingRoomPlayersEvent()
		{
		}
	}
}
