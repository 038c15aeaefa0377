/*
 * Static definition of an item: its ItemType, CharacterClass, coin price, loot chance, minimum
 * user level, and a dictionary of ClassItemUpgrade entries keyed by int.
 */
namespace QuaneRel.Db.Model.Entities.Static
{
    using System;
    using System.Collections.Generic;

    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class Item
    {
        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        public virtual float FireRate { get; set; }

        public virtual ItemType ItemType { get; set; }

        public virtual CharacterClass Class { get; set; }

        public virtual int CoinsPrice { get; set; }

        public virtual float LootChance { get; set; }

        public virtual int MinUserLevel { get; set; }

        public virtual IDictionary<int, ClassItemUpgrade> Upgrades { get; set; }
            = new Dictionary<int, ClassItemUpgrade>();

        public override string ToString()
        {
            // A null Name concatenates as empty, so Id 5 with no name prints "Item 5: ".
            return "Item " + this.Id + ": " + this.Name;
        }
    }
}
