namespace QuaneRel.MasterServer.LobbyMatchmaking.Core.Slots
{
    /// <summary>
    /// Ready is 0, so a default value reads as Ready, not NotReadyYet.
    /// </summary>
    public enum SlotPlayerState
    {
        Ready,
        NotReadyYet,
        DisconnectedFromMaster
    }
}
