/*
 * Master event carrying a lobby state together with matchmaking properties. The state is kept in a
 * byte here, not in the int that LobbyChangedEvent uses.
 */
using QuaneRel.Db.Model;
using QuaneRel.MasterServer.LobbyMatchmaking.Core.Core;

namespace QuaneRel.Events.Master
{
	public class LobbyStateChangedWithDataEvent : DataContract
	{
		[DataMember(Code = 0)]
		public byte StateCode { get; set; }

		public LobbyStateEnum State
		{
			get { return (LobbyStateEnum)StateCode; }
			// A LobbyStateEnum value must lie in 0–255 to come back unchanged through this byte
			// cast.
			set { StateCode = (byte)value; }
		}

		[DataMember(Code = 1)]
		public Container<LobbyMatchmakingPropertiesValue> Data { get; set; }

		public LobbyStateChangedWithDataEvent(LobbyStateEnum state, Container<LobbyMatchmakingPropertiesValue> data)
		{
			Data = data;
			State = state;
		}

		public LobbyStateChangedWithDataEvent()
		{
		}
	}
}
