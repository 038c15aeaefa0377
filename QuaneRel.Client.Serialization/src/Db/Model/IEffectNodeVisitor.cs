/*
 * Visitor over effect nodes, with callbacks for attached effects, for buffs, and for reusable
 * buffs passed only as an int.
 */
using QuaneRel.Db.Model.BuffSettings;
using QuaneRel.Db.Model.EffectSettings;

namespace QuaneRel.Db.Model
{
    public interface IEffectNodeVisitor
    {
        void Visit(AttachedEffectSettings effect);
        void Visit(BasicBuffSettings buff);
        void VisitReusableBuff(int reusableBuff);
    }
}
