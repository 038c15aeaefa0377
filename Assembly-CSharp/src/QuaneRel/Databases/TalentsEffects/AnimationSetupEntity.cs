using System;
using QuaneRel.Databases.Base;

namespace QuaneRel.Databases.TalentsEffects
{
    /// <summary>
    /// A row of the animation effects table.
    /// </summary>
    [Serializable]
    public struct AnimationSetupEntity : IDatabaseEntity
    {
    }
}
