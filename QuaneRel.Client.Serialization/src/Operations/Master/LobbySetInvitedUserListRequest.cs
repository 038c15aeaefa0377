/*
 * Replaces a lobby's invited users with a full list of ids, rather than adding or removing some.
 */
using QuaneRel.InGame;

namespace QuaneRel.Operations.Master
{
    public class LobbySetInvitedUserListRequest : Operation
    {
        public LobbySetInvitedUserListRequest()
        {
        }

        /// <summary>
        /// The caller's array is stored as given.
        /// </summary>
        public LobbySetInvitedUserListRequest(int[] userIds)
        {
            UserIds = userIds;
        }

        [DataMember(Code = 0)]
        public int[] UserIds { get; set; }

    }
}
