/*
 * Describes an item type with a stat type and two upgrade collections: common upgrades keyed by
 * int, and a set of class tier upgrades.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    using System;
    using System.Collections.Generic;

    using Iesi.Collections.Generic;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class ItemType
    {
        public virtual int Id { get; set; }

        public virtual string Name { get; set; }


        public virtual ItemStatType StatType { get; set; }

        public virtual IDictionary<int, CommonItemTypeUpgrade> Upgrades { get; set; }
            = new Dictionary<int, CommonItemTypeUpgrade>();

        /// <summary>
        /// Fully qualified because System.Collections.Generic also declares ISet&lt;T&gt;, and with
        /// both usings the short name would be ambiguous.
        /// </summary>
        public virtual Iesi.Collections.Generic.ISet<ClassTierItemTypeUpgrade> TierUpgrades { get; set; }
            = new HashedSet<ClassTierItemTypeUpgrade>();
    }
}
