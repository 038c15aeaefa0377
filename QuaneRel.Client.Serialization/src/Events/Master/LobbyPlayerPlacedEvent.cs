/*
 * Master event placing a user into a lobby slot. The constructor takes the slot index before the
 * user, the reverse of their member codes.
 */
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Events.Master
{
	public class LobbyPlayerPlacedEvent : DataContract
	{
		[DataMember(Code = 0)]
		public User.PublishedInfo User { get; set; }

		[DataMember(Code = 1)]
		public int SlotIndex { get; set; }

		public LobbyPlayerPlacedEvent(int slotIndex, User.PublishedInfo user)
		{
			SlotIndex = slotIndex;
			User = user;
		}

		public LobbyPlayerPlacedEvent()
		{
		}
	}
}
