
/*
 * Response carrying one integer timestamp under code 0.
 */
namespace QuaneRel.Operations.Game
{
	public class TimestampResponse
	{
		[DataMember(Code = 0)]
		public int Timestamp { get; set; }

		public TimestampResponse()
		{
		}
	}
}
