/*
 * Request marking a set of abilities as viewed, sent as one id array.
 */
namespace QuaneRel.Operations.Master
{
    public class SetAbilityViewedRequest : Operation
    {
        public SetAbilityViewedRequest()
        {
        }

		[DataMember(Code = 0)]
		public int[] AbilityIds
		{
			get;
			set;
		}

		public SetAbilityViewedRequest(int[] abilityIds)
		{
			AbilityIds = abilityIds;
		}
	}
}
