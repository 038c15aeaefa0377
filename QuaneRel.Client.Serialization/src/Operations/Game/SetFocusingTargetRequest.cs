/*
 * Request naming the actor to focus on as the current target.
 */
namespace QuaneRel.Operations.Game
{
	public class SetFocusingTargetRequest : Operation
	{
		public SetFocusingTargetRequest()
		{
		}

		[DataMember(Code = 0)]
		public int TargetActorNr { get; set; }
	}
}
