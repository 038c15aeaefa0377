/*
 * Returns whether the invite or acceptance worked, with the user's published info.
 */
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Operations.Master
{
    public class GuildInviteOrAcceptJoinResponse
    {
        [DataMember(Code = 0)]
        public bool Success { get; set; }

        [DataMember(Code = 1)]
        public User.PublishedInfo User { get; set; }
    }
}
