/*
 * Request to use an ability on a target actor; its two fields use codes 0 and 2.
 */
using QuaneRel.Operations;

namespace QuaneRel.Operations.Game
{
	public class AbilityUseRequest : Operation
	{
		public AbilityUseRequest()
		{
		}

        [DataMember(Code = 0)]
        public int TargetActorNr { get; set; }

        [DataMember(Code = 2)]
        public int AbilityId { get; set; }
    }
}
