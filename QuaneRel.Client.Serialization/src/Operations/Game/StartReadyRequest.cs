/*
 * Ready request reporting loading progress as a single byte percentage.
 */
namespace QuaneRel.Operations.Game
{
	public class StartReadyRequest : Operation
	{
		[DataMember(Code = 0)]
		public byte LoadingPercent { get; set; }

		public StartReadyRequest()
		{
		}
	}
}
