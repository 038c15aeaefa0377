/*
 * Defines a challenge by Category, a TriggerComparsion string with a float TriggerCriteria, a
 * SuccessCounterCriteria count, and a RewardCategory with a base value.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    using System;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class SmartChallenge
    {
        public virtual int Id { get; set; }

        public virtual SmartChallengeCategory Category { get; set; }

        public virtual int SuccessCounterCriteria { get; set; }

        public virtual string Name { get; set; }

        public virtual string TriggerComparsion { get; set; }

        public virtual float TriggerCriteria { get; set; }

        public virtual SmartChallengeRewardCategory RewardCategory { get; set; }

        public virtual float RewardBaseValue { get; set; }

        public override string ToString()
        {
            // Prints as "ChallengeInfo 4: Name", using the label ChallengeInfo rather than the
            // type name.
            return string.Format("ChallengeInfo {0}: {1}", this.Id, this.Name);
        }
    }
}
