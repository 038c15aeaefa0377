/*
 * Returns the users that a nickname search matched.
 */
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Operations.Master
{
    public class FindMatchingUsersResponse
    {
        [DataMember(Code = 0)]
        public User.PublishedInfo[] Users { get; set; }

        public FindMatchingUsersResponse()
        {

        }
    }
}
