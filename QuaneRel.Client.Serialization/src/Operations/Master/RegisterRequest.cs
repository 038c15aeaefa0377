/*
 * A registration request, built on AuthenticateRequestBase, that adds a client string, a country
 * and an optional cheat code string.
 */
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Operations.Master
{
    public class RegisterRequest : AuthenticateRequestBase
    {
        public RegisterRequest()
        {
        }

        /// <summary>
        /// Codes start at 1 and skip 3 here.
        /// </summary>
        [DataMember(Code = 1)]
        public string Client { get; set; }

        [DataMember(Code = 2)]
        public string Country { get; set; }

        [DataMember(Code = 4, IsOptional = true)]
        public string CheaterStartCheatCode { get; set; }
    }
}
