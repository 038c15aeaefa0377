/*
 * Request for a video reward boost on one ability, identified by its ability info id under code 1.
 */
namespace QuaneRel.Operations.Master
{
    public class VideoRewardAbilityBoostRequest : Operation
    {
        public VideoRewardAbilityBoostRequest()
        {
        }

        public VideoRewardAbilityBoostRequest(int abilityInfoId)
        {
            AbilityInfoId = abilityInfoId;
        }

        [DataMember(Code = 1)]
        public int AbilityInfoId
        {
            get;
            set;
        }
    }
}
