/*
 * Bit flags of target relations that can be combined; Self | Hostile, for example, is 5.
 */
using System;

namespace QuaneRel.Db.Model.AbilitySettings
{
    [Flags]
    public enum TargetRelationsType
    {
        None=0,
        Self=1,
        Friends=1<<1,//== 2,
        Hostile=1<<2,//== 4,
    }
}
