/*
 * Names a lobby by its Guid.
 */
using System;
using QuaneRel.InGame;

namespace QuaneRel.Operations.Master
{
    public class LobbyByGuidRequest : Operation
    {
        public LobbyByGuidRequest()
        {
        }

        /// <summary>
        /// Guid is a value type, so the lobby id is copied in.
        /// </summary>
        public LobbyByGuidRequest(Guid lobbyGuid)
        {
            LobbyGuid = lobbyGuid;
        }

        [DataMember(Code = 0)]
        public Guid LobbyGuid { get; set; }

    }

}
