using System;
using AqlaSerializer;

namespace QuaneRel.Db.Model.BuffSettings
{
    /// <summary>
    /// A buff given by a power-up picked up in a match.
    /// </summary>
    [Serializable]
    [SerializableType(ModelId = DbModel.Id)]
    public class PowerUpBuffSettings : BasicBuffSettings
    {
    }
}
