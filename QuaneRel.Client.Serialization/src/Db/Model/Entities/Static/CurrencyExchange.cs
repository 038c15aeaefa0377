/*
 * Holds four integers under an Id: Gold and Coins amounts, and PriceGold and PriceCoins. No logic
 * here ties them together.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    using System;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class CurrencyExchange
    {
        public virtual int Id { get; set; }

        public virtual int Gold { get; set; }

        public virtual int Coins { get; set; }

        public virtual int PriceGold { get; set; }

        public virtual int PriceCoins { get; set; }
    }
}
