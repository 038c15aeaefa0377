/*
 * Returns the published info of one user.
 */
using QuaneRel.Db.Model.Entities;
using QuaneRel.InGame;

namespace QuaneRel.Operations.Master
{
    public class GetUserResponse
    {
        [DataMember(Code = 0)]
        public User.PublishedInfo User { get; set; }
    }
}
