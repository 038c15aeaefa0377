/*
 * Returns whether a guild create or alter worked, with the guild's published info.
 */
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Operations.Master
{
	public class GuildCreateOrAlterResponse
	{
		[DataMember(Code = 0)]
		public bool Success { get; set; }

		[DataMember(Code = 1)]
		public Guild.PublishedInfo Guild { get; set; }
	}
}
