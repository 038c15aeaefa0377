/*
 * Master event carrying a MatchResults value under code 1.
 */
namespace QuaneRel.Events.Master
{
	public class MatchResultsEvent : DataContract
	{
		[DataMember(Code = 1)]
		public MatchResults Results { get; set; }
	}
}
