/*
 * Request to damage a target actor, with the attack type sent as one byte.
 */
namespace QuaneRel.Operations.Game
{
	public class DamageRequest : Operation
	{
		public DamageRequest()
		{
		}
		
		[DataMember(Code = 0)]
		public int TargetActorNr { get; set; }

        [DataMember(Code = 2)]
        public byte AttackType { get; set; }
    }
}
