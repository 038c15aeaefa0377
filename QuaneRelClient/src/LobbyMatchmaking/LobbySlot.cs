using QuaneRel.Client.Guild;
using static QuaneRel.Db.Model.Entities.User;
using QuaneRel.MasterServer.LobbyMatchmaking.Core.Slots;
#pragma warning disable 1591

namespace QuaneRel.Client.LobbyMatchmaking
{
    /// <summary>
    ///     Represents one lobby's slot.
    /// </summary>
    public class LobbySlot
    {
        /// <summary>
        /// Gets the slot's mode or state.
        /// </summary>
        public SlotMode Mode { get; internal set; }

        /// <summary>
        /// Gets the slot player's state or none.
        /// </summary>
        public SlotPlayerState PlayerState { get; internal set; }

        /// <summary>
        ///     Gets the user info of user staying in this slot or slot is free.
        /// </summary>
        public PublishedInfo PlacedUser { get; internal set; }

        public int Index { get; private set; }

        /// <summary>
        /// Exchanges user, player state and mode between two slots, while each slot keeps its own
        /// index.
        /// </summary>
        internal static void SwapState(LobbySlot slot1, LobbySlot slot2)
        {
            var userId = slot1.PlacedUser;
            slot1.PlacedUser = slot2.PlacedUser;
            slot2.PlacedUser = userId;

            var playerState = slot1.PlayerState; 
            slot1.PlayerState = slot2.PlayerState;
            slot2.PlayerState = playerState;

            var mode = slot1.Mode;
            slot1.Mode = slot2.Mode;
            slot2.Mode = mode;
        }
        
        /// <summary>
        /// Index is fixed at construction and only the slot contents change afterwards.
        /// </summary>
        public LobbySlot(int index, SlotMode mode, PublishedInfo placedUser, SlotPlayerState playerState)
        {
            Mode = mode;
            PlacedUser = placedUser;
            PlayerState = playerState;
            Index = index;
        }

        /// <summary>
        /// Builds an empty slot whose mode, state and user keep their default values.
        /// </summary>
        public LobbySlot(int index)
        {
            Index = index;
        }

        public override string ToString()
        {
            // Reads PlacedUser.Id directly, so it assumes a user is placed in the slot.
            return string.Format("LobbySlot ({0}, u{1}, {2})", Mode, PlacedUser.Id, PlayerState);
        }
    }
}
