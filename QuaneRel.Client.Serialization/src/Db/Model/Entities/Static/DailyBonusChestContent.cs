/*
 * One chest entry belonging to a DailyBonus. It carries a float Chance, a Reward reference and
 * flat Coins, Gold and XP, and DailyBonus is the back reference to the owning day.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    using System;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class DailyBonusChestContent
    {
        public virtual int Id { get; set; }

        public virtual float Chance { get; set; }

        public virtual Reward Reward { get; set; }

        public virtual DailyBonus DailyBonus { get; set; }

        public virtual int Coins { get; set; }

        public virtual int Gold { get; set; }

        public virtual int XP { get; set; }
    }
}
