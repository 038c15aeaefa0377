/*
 * Describes one VIP rank by number: the balance it requires, whether it expires, gold, coin and
 * potion regen coefficients, and extra potion slots.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    [AqlaSerializer.SerializableType(ModelId = (AModelId)3)]
    public class VipRank
    {
        public virtual int Nr { get; set; }

        public virtual int RequiredBalance { get; set; }

        public virtual bool Expirable { get; set; }

        public virtual float IapGoldAddK { get; set; }

        public virtual float IapCoinsAddK { get; set; }

        public virtual float PotionRegenTimeSubtractK { get; set; }

        public virtual int AdditionalPotionSlots { get; set; }
    }
}
