/*
 * Asks for a number of users, optionally from the player's own country.
 */
using QuaneRel.Db.Model.Entities;
using QuaneRel.InGame;

namespace QuaneRel.Operations.Master
{
    public class GetUsersByRequest : Operation
    {
        public GetUsersByRequest()
        {

        }

        [DataMember(Code = 0)]
        public int Count { get; set; }

        [DataMember(Code = 1)]
        public bool MyCountry { get; set; }


    }
}
