/*
 * Searches users using a nickname string.
 */
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Operations.Master
{
    public class FindMatchingUsersRequest : Operation
    {
        public FindMatchingUsersRequest()
        {

        }

        [DataMember(Code = 0)]
        public string Nickname { get; set; }
    }

    
}
