/*
 * Changes a lobby's invites by adding and removing user ids, sent as two separate lists.
 */
using QuaneRel.InGame;

namespace QuaneRel.Operations.Master
{
    public class LobbyAddRemoveInvitesRequest : Operation
    {
        public LobbyAddRemoveInvitesRequest()
        {
        }

        /// <summary>
        /// Both arrays are kept as given. This class does not check whether an id appears in both
        /// lists.
        /// </summary>
        public LobbyAddRemoveInvitesRequest(int[] addInvitedUserIds, int[] removeInvitedUserIds)
        {
            AddInvitedUserIds = addInvitedUserIds;
            RemoveInvitedUserIds = removeInvitedUserIds;
        }

        [DataMember(Code = 0)]
        public int[] AddInvitedUserIds { get; set; }

        [DataMember(Code = 1)]
        public int[] RemoveInvitedUserIds { get; set; }

    }
}
