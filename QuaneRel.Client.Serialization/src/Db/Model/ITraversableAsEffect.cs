/*
 * Lets a node hand itself and its children to an effect visitor.
 */
using QuaneRel.Db.Model.EffectSettings;

namespace QuaneRel.Db.Model
{
    public interface ITraversableAsEffect
    {
        void TraverseRecursively(IEffectNodeVisitor visitor);
    }
}
