/*
 * Master event carrying a lobby's optional info container, its host, its state and its matchmaking
 * properties. The state travels as an int code, and State casts that code to LobbyStateEnum.
 */
using QuaneRel.Db.Model;
using QuaneRel.Db.Model.Entities;
using QuaneRel.MasterServer.LobbyMatchmaking.Core.Core;

namespace QuaneRel.Events.Master
{
	public class LobbyChangedEvent : DataContract
	{
		[DataMember(Code = 0, IsOptional = true)]
		public Container<LobbyInfoValue> Info { get; set; }

		[DataMember(Code = 1)]
		public User.PublishedInfo Host { get; set; }

		[DataMember(Code = 2)]
		public int StateCode { get; set; }

		[DataMember(Code = 3)]
		public Container<LobbyMatchmakingPropertiesValue> MatchmakingProperties { get; set; }

		public LobbyStateEnum State
		{
			get { return (LobbyStateEnum)StateCode; }
			set { StateCode = (int)value; }
		}

		/// <summary>
		/// Each assignment is independent, so the order, with Host set before Info, has no effect;
		/// state is stored only through StateCode.
		/// </summary>
		public LobbyChangedEvent(
			Container<LobbyInfoValue> info,
			User.PublishedInfo host,
			LobbyStateEnum state,
			Container<LobbyMatchmakingPropertiesValue> matchmakingProperties)
		{
			Host = host;
			Info = info;
			State = state;
			MatchmakingProperties = matchmakingProperties;
		}

		public LobbyChangedEvent()
		{
		}
	}
}
