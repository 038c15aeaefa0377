using System;
using AqlaSerializer;

namespace QuaneRel.Db.Model.EffectSettings
{
    /// <summary>
    /// Base of the effect tree nodes; the subclasses visit their child effects after calling this.
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = (AModelId) AqlaModels.BalanceMetadata)]
    public abstract class AttachedEffectSettings : ITraversableAsEffect
    {
        public virtual void TraverseRecursively(IEffectNodeVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
