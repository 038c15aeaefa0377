/*
 * Sends the id of an invited user as a string, not an int.
 */
using QuaneRel.Db.Model.Entities;
using QuaneRel.InGame;

namespace QuaneRel.Operations.Master
{
    public class ProcessFacebookInviteRequest : Operation
    {
        public ProcessFacebookInviteRequest() { }

        [DataMember(Code = 0)]
        public string InvitedUserId { get; set; }
    }
}
