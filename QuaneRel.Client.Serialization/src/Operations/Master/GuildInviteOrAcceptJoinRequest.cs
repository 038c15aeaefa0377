/*
 * Names a user by nickname or by id, both optional, for a guild invite or a join acceptance.
 */
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Operations.Master
{
	public class GuildInviteOrAcceptJoinRequest : Operation
	{
		public GuildInviteOrAcceptJoinRequest()
		{
		}

		[DataMember(Code = 0, IsOptional = true)]
		public string NickName { get; set; }

		[DataMember(Code = 1, IsOptional = true)]
		public int? Id { get; set; }
	}
}
