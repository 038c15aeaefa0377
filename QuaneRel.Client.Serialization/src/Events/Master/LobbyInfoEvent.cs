/*
 * Master event listing lobbies, with each LobbyInfoValue wrapped in its own Container, under code
 * 0.
 */
using QuaneRel.Db.Model;
using QuaneRel.MasterServer.LobbyMatchmaking.Core.Core;

namespace QuaneRel.Events.Master
{
	public class LobbyInfoEvent : DataContract
	{
		[DataMember(Code = 0)]
		public Container<LobbyInfoValue>[] Lobby { get; set; }

		public LobbyInfoEvent(Container<LobbyInfoValue>[] lobby)
		{
			Lobby = lobby;
		}

		public LobbyInfoEvent()
		{
		}
	}
}
