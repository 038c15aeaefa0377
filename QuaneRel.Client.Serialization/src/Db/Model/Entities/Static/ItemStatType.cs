/*
 * Item stat kinds, marked serializable and registered with AqlaSerializer in the shared-settings
 * model.
 */
using System;
using AqlaSerializer;
using QuaneRel.Common;

namespace QuaneRel.Db.Model.Entities.Static
{
    [Serializable]
    [SerializableType(ModelId = ModelIds.SharedSettingsModel)]
    public enum ItemStatType
    {
        Attack,
        Defence,
        HitPoints,
    }
}
