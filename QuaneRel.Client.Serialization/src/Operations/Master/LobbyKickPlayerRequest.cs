/*
 * Kicks one player from the lobby by user id.
 */
using QuaneRel.InGame;

namespace QuaneRel.Operations.Master
{
    public class LobbyKickPlayerRequest : Operation
    {
        public LobbyKickPlayerRequest()
        {
        }

        /// <summary>
        /// Only stores the id; any check on it is left to the receiver.
        /// </summary>
        public LobbyKickPlayerRequest(int userId)
        {
            UserId = userId;
        }

        [DataMember(Code = 0)]
        public int UserId { get; set; }

    }
}
