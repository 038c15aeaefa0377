/*
 * Serializable byte enum of attack range kinds with the explicit values zero, one and two.
 */
using System;
using AqlaSerializer;
using QuaneRel.Common;

namespace QuaneRel.Db.Model.EffectSettings
{
    [Serializable]
    public enum AttackRangeType : byte
    {
        Melee = 0,
        Range = 1,
        Buff = 2,
    }
}
