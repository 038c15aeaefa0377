/*
 * Master events for lobby slots: one slot's mode, one slot's player state, an initialization of
 * all slots, and a swap of two slot indices. Slot mode and player state travel as int codes, and
 * typed properties cast them to SlotMode and SlotPlayerState. The initialization event carries the
 * same kinds of codes as raw int arrays alongside the slot users.
 */
using QuaneRel.Db.Model.Entities;
using QuaneRel.MasterServer.LobbyMatchmaking.Core.Slots;

namespace QuaneRel.Events.Master
{
	public class LobbySlotModeChangedEvent : DataContract
	{
		[DataMember(Code = 0)]
		public int SlotIndex { get; set; }

		[DataMember(Code = 1)]
		public int SlotModeCode { get; set; }

		public SlotMode SlotMode
		{
			get { return (SlotMode)SlotModeCode; }
			set { SlotModeCode = (int)value; }
		}

		public LobbySlotModeChangedEvent(int slotIndex, SlotMode slotMode)
		{
			SlotIndex = slotIndex;
			SlotMode = slotMode;
		}

		public LobbySlotModeChangedEvent()
		{
		}
	}

	public class LobbySlotPlayerStateChangedEvent : DataContract
	{
		[DataMember(Code = 0)]
		public int SlotIndex { get; set; }

		[DataMember(Code = 1)]
		public int PlayerStateCode { get; set; }

		public SlotPlayerState PlayerState
		{
			get { return (SlotPlayerState)PlayerStateCode; }
			set { PlayerStateCode = (int)value; }
		}

		public LobbySlotPlayerStateChangedEvent(int slotIndex, SlotPlayerState playerState)
		{
			SlotIndex = slotIndex;
			PlayerState = playerState;
		}

		public LobbySlotPlayerStateChangedEvent()
		{
		}
	}

	public class LobbySlotsInitializationEvent : DataContract
	{
		[DataMember(Code = 1)]
		public User.PublishedInfo[] SlotUsers { get; set; }

		/// <summary>
		/// These are raw codes rather than enums, so a reader casts each entry to SlotMode or
		/// SlotPlayerState itself, as the single-slot events above do.
		/// </summary>
		[DataMember(Code = 2)]
		public int[] SlotModeCodes { get; set; }

		[DataMember(Code = 3)]
		public int[] SlotPlayerStateCodes { get; set; }

		/// <summary>
		/// Stores the three arrays as given; nothing checks that their lengths agree.
		/// </summary>
		public LobbySlotsInitializationEvent(
			User.PublishedInfo[] slotUsers,
			int[] slotModeCodes,
			int[] slotPlayerStateCodes)
		{
			SlotUsers = slotUsers;
			SlotModeCodes = slotModeCodes;
			SlotPlayerStateCodes = slotPlayerStateCodes;
		}

		public LobbySlotsInitializationEvent()
		{
		}
	}

	public class LobbySlotsSwappedEvent : DataContract
	{
		[DataMember(Code = 0)]
		public int Index1 { get; set; }

		[DataMember(Code = 1)]
		public int Index2 { get; set; }

		public LobbySlotsSwappedEvent(int index1, int index2)
		{
			Index1 = index1;
			Index2 = index2;
		}

		public LobbySlotsSwappedEvent()
		{
		}
	}
}
