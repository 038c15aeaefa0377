/*
 * Keys a setting by the GameMode value itself and stores only an InitialMana integer for that
 * mode.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    using System;

    using QuaneRel.InGame;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class ConfigurationGameMode
    {
        public virtual GameMode Id { get; set; }

        public virtual int InitialMana { get; set; }
    }
}
