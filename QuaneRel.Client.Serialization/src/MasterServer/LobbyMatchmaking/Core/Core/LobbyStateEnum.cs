/*
 * Lobby states: accepting players, handed to matchmaking, or abandoned.
 */
namespace QuaneRel.MasterServer.LobbyMatchmaking.Core.Core
{
    public enum LobbyStateEnum
    {
        AcceptingPlayers,
        DelegatedToMatchmaking,
        Abandoned
    }
}
