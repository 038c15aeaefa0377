/*
 * How a lobby slot is filled: a reserved player, a random player, or closed.
 */
namespace QuaneRel.MasterServer.LobbyMatchmaking.Core.Slots
{
    public enum SlotMode
    {
        PlaceForPlayer,
        RandomPlayer,
        Closed
    }
}
