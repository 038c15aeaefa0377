/*
 * Serializable enum, registered with AqlaSerializer under the shared-settings model id, for hit
 * point change effect modes.
 */
using System;
using AqlaSerializer;

namespace QuaneRel.Db.Model.EffectSettings
{
    [Serializable]
    [SerializableType(ModelId = ModelIds.SharedSettingsModel)]
    public enum HitPointsChangeEffectMode
    {
        Normal,
        MaxSubjectHitPointsK,
    }
}
