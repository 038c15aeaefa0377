/*
 * Pairs a BasicBuffSettings with an upgrade level as one serializable value. Both properties are
 * get-only, and only the two-argument constructor assigns them here. The parameterless constructor
 * leaves Settings null and UpgradeLevel 0, not -1.
 */
#region using

using System.Diagnostics.CodeAnalysis;

using AqlaSerializer;
using QuaneRel.Db.Model;
using QuaneRel.Db.Model.BuffSettings;
using QuaneRel.Db.Model.EffectSettings;
using QuaneRel.Shared;


using SlimMath;

#pragma warning disable 1591

#endregion

namespace QuaneRel.InGame
{
    [SerializableType(ModelId = SerializationModel.WithXmlInfo)]
    public class CharacterBuffSettings
    {
        public BasicBuffSettings Settings { get; }

        /// <summary>
        /// If not -1, specifies personal ability upgrade level
        /// </summary>
        public int UpgradeLevel { get; }

        public CharacterBuffSettings(BasicBuffSettings settings, int upgradeLevel)
        {
            Settings = settings;
            UpgradeLevel = upgradeLevel;
        }

        public CharacterBuffSettings()
        {

        }
    }
}
