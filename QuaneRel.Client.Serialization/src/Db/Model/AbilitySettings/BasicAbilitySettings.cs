using System;
using AqlaSerializer;
using QuaneRel.Db.Model.EffectSettings;
using QuaneRel.Db.Model.Entities.Static;

namespace QuaneRel.Db.Model.AbilitySettings
{
    /// <summary>
    /// Settings of an active ability; times are in milliseconds.
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = DbModel.Id)]
    public class BasicAbilitySettings : ITraversableAsEffect
    {
        public Ability DbEntity { get; set; }

        public EffectFloat CastingTime { get; set; }

        public EffectFloat? ActivatedTime { get; set; }

        public TargetRelationsType ApplicableTargets { get; set; }

        public BasicAbilitySettings()
        {
        }

        public BasicAbilitySettings(Ability ability)
        {
            DbEntity = ability;
        }

        /// <summary>
        /// The basic ability holds no effect nodes of its own; subclasses visit theirs.
        /// </summary>
        public virtual void TraverseRecursively(IEffectNodeVisitor visitor)
        {
        }
    }
}
