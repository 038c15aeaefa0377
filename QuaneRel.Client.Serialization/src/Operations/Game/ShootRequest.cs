/*
 * Shoot request naming both the sending actor and the target actor, under codes 0 and 1.
 */
namespace QuaneRel.Operations.Game
{
    public class ShootRequest : Operation
    {
        public ShootRequest()
        {
        }
		
		[DataMember(Code = 0)]
		public int SenderActorNr { get; set; }

        [DataMember(Code = 1)]
        public int TargetActorNr { get; set; }
    }
}
