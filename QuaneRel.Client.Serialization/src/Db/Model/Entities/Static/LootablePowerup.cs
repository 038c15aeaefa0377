/*
 * Stores a named powerup with four float AddK values, for attack, speed, armor and stamina, plus
 * an integer Time.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    using System;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class LootablePowerup
    {
        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        public virtual float AttackAddK { get; set; }

        public virtual float SpeedAddK { get; set; }

        public virtual float ArmorAddK { get; set; }

        public virtual float StaminaAddK { get; set; }

        public virtual int Time { get; set; }
    }
}
