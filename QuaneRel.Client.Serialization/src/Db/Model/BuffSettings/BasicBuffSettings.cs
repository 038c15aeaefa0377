using System;
using System.Collections.Generic;
using AqlaSerializer;
using QuaneRel.Db.Model.EffectSettings;

namespace QuaneRel.Db.Model.BuffSettings
{
    /// <summary>
    /// A buff: its effects apply while it lasts (Duration in milliseconds).
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = DbModel.Id)]
    public class BasicBuffSettings : ITraversableAsEffect
    {
        public string Name { get; set; }

        public EffectFloat? Duration { get; set; }

        public List<string> Tags { get; set; }

        public bool InvisibleToClient { get; set; }

        public int? PasssiveAbilityId { get; set; }

        public float ApplyChance { get; set; }

        public bool IsNegative { get; set; }

        public BuffStackingMode Stacking { get; set; }

        public List<AttachedEffectSettings> Effects { get; set; }

        public BasicBuffSettings()
        {
            Tags = new List<string>();
            Effects = new List<AttachedEffectSettings>();
        }

        /// <summary>
        /// Visits the buff, then each of its effects in list order; null entries are skipped.
        /// </summary>
        public virtual void TraverseRecursively(IEffectNodeVisitor visitor)
        {
            visitor.Visit(this);
            if (Effects != null)
                foreach (var effect in Effects)
                    effect?.TraverseRecursively(visitor);
        }
    }
}
