namespace QuaneRel.MasterServer.LobbyMatchmaking.Core.Slots
{
    /// <summary>
    /// Ready is 0, so a default value reads as Ready, not NotReadyYet.
    /// </summary>
    public enum SlotPlayerState
    {
        Ready,
        NotReadyYet,
        DisconnectedFromMaster,
        // Client-side only: an invitee not yet in the slot, and a host shown without a state.
        Invited,
        None
    }
}
