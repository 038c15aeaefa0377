/*
 * Master event saying which lobby slot was emptied and whether that removal was a kick.
 */
namespace QuaneRel.Events.Master
{
	public class LobbyPlayerRemovedEvent : DataContract
	{
		[DataMember(Code = 0)]
		public int SlotIndex { get; set; }

		[DataMember(Code = 1)]
		public bool WasKicked { get; set; }

		public LobbyPlayerRemovedEvent(int slotIndex, bool wasKicked)
		{
			SlotIndex = slotIndex;
			WasKicked = wasKicked;
		}

		public LobbyPlayerRemovedEvent()
		{
		}
	}
}
