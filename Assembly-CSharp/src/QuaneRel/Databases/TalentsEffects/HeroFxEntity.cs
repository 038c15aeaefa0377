using System;
using QuaneRel.Databases.Base;

namespace QuaneRel.Databases.TalentsEffects
{
    /// <summary>
    /// A row of the heroes effects table.
    /// </summary>
    [Serializable]
    public struct HeroFxEntity : IDatabaseEntity
    {
    }
}
