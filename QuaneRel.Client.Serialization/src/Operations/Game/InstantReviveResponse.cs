/*
 * Response giving the gold difference from an instant revive, under code 0.
 */
using QuaneRel.Common;

namespace QuaneRel.Operations.Game
{
	public class InstantReviveResponse
	{
		[DataMember(Code = 0)]
		public int GoldDifference
		{
			get;
			set;
		}

		public InstantReviveResponse()
		{
		}
	}
}
