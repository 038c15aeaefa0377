/*
 * Holds a level number, its accumulated XP cap and a DeltaModifier.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    using System;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class PlayerLevel
    {
        public PlayerLevel()
        {
        }

        /// <summary>
        /// The 0.05 initializer runs before this body, so the deltaModifier argument always
        /// replaces it. The parameterless constructor keeps 0.05.
        /// </summary>
        public PlayerLevel(int level, int accumulatedXpCap, float deltaModifier)
        {
            this.AccumulatedXpCap = accumulatedXpCap;
            this.DeltaModifier = deltaModifier;
            this.Level = level;
        }

        public virtual int Level { get; set; }

        public virtual int AccumulatedXpCap { get; set; }

        public virtual float DeltaModifier { get; set; } = 0.05f;
    }
}
