/*
 * Looks up a guild by name or by id; both are optional.
 */
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Operations.Master
{
	public class GuildGetInfoByNameRequest : Operation
	{
		public GuildGetInfoByNameRequest()
		{
		}

		[DataMember(Code = 0, IsOptional = true)]
		public string Name { get; set; }

		/// <summary>
		/// Nullable, so a request that uses only the name leaves it null.
		/// </summary>
		[DataMember(Code = 1, IsOptional = true)]
		public int? Id { get; set; }
	}
}
