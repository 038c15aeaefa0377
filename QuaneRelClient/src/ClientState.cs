/*
 * Connection lifecycle states, grouped into master-server phases, game-server phases and the final
 * shutdown.
 */
namespace QuaneRel.Client
{
	public enum ClientState
	{
		Uninitialized,

		ConnectingToMasterserver,
		ConnectedToMaster,
		Authenticated,
		DisconnectingFromMasterserver,

		ConnectingToGameserver,
		ConnectedToGameserver,
		Joining,
		Joined,
		DisconnectingFromGameserver,

		Disconnecting,
		Disconnected
	}
}
