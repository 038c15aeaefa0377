/*
 * Melee attack request listing victim ids; its only constructor takes that array.
 */
namespace QuaneRel.Operations.Game
{
	public class MeleeAttackRequest : Operation
	{
		public MeleeAttackRequest(int[] victims)
		{
			Victims = victims;
		}

		[DataMember(Code = 0)]
		public int[] Victims { get; set; }
	}
}
