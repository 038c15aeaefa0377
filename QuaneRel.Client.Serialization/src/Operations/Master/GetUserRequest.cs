/*
 * Looks up one user by nickname or by id. Both are optional, so a request may carry either one.
 */
using QuaneRel.Db.Model.Entities;
using QuaneRel.InGame;

namespace QuaneRel.Operations.Master
{
    public class GetUserRequest : Operation
    {
        public GetUserRequest()
        {
        }

        [DataMember(Code = 0, IsOptional = true)]
        public string NickName { get; set; }

        /// <summary>
        /// Nullable, so no id stays null instead of 0.
        /// </summary>
        [DataMember(Code = 1, IsOptional = true)]
        public int? Id { get; set; }
    }
}
