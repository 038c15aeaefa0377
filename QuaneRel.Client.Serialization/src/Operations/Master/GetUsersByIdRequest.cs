/*
 * Asks for users by a list of int ids. Full asks for the fuller form of their data.
 */
using QuaneRel.Db.Model.Entities;
using QuaneRel.InGame;

namespace QuaneRel.Operations.Master
{
    public class GetUsersByIdRequest : Operation
    {
        public GetUsersByIdRequest()
        {
        }

        /// <summary>
        /// The id list comes first in the parameters but is stored under code 1; Full is stored
        /// under code 0.
        /// </summary>
        public GetUsersByIdRequest(int[] ids, bool full)
        {
            Full = full;
            Ids = ids;
        }

        [DataMember(Code = 0)]
        public bool Full { get; set; }

        [DataMember(Code = 1)]
        public int[] Ids { get; set; }
    }
}
