/*
 * Sets the mode of one lobby slot by index. The mode goes on the wire as an int and is exposed as
 * SlotMode.
 */
using QuaneRel.InGame;
using QuaneRel.MasterServer.LobbyMatchmaking.Core.Slots;

namespace QuaneRel.Operations.Master
{
    public class LobbySetSlotModeRequest : Operation
    {
        public LobbySetSlotModeRequest()
        {
        }

        public LobbySetSlotModeRequest(int slotIndex, SlotMode slotMode)
        {
            SlotIndex = slotIndex;
            // Writes through the SlotMode property, so SlotModeCode holds the int value of
            // slotMode.
            SlotMode = slotMode;
        }

        [DataMember(Code = 0)]
        public int SlotIndex { get; set; }

        [DataMember(Code = 1)]
        public int SlotModeCode { get; set; }

        public SlotMode SlotMode
        {
            // Casts with no range check; an int outside SlotMode still reads back as that number.
            get { return (SlotMode) SlotModeCode; }
            set { SlotModeCode = (int) value; }
        }
    }
}
