/*
 * Asks to change the player's nickname and country, sent as plain strings under codes 0 and 2.
 */
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Operations.Master
{
    public class ChangeNicknameRequest : Operation
    {
        public ChangeNicknameRequest()
        {

        }

        [DataMember(Code = 0)]
        public string Nickname { get; set; }

        [DataMember(Code = 2)]
        public string Country { get; set; }
    }
}
