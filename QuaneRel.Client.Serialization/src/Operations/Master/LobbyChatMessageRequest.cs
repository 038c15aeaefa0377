/*
 * Sends one chat message string to the lobby.
 */
using QuaneRel.InGame;

namespace QuaneRel.Operations.Master
{
    public class LobbyChatMessageRequest : Operation
    {
        public LobbyChatMessageRequest()
        {
        }

        [DataMember(Code = 0)]
        public string Message { get; set; }
    }
}
