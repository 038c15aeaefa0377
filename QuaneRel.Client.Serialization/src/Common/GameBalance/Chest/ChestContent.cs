/*
 * Carries what a chest holds: its type, a coin amount, a tier id, a set of abilities, per-slot
 * states and a lock flag. ToString prints a one-line summary of these.
 */
using System.Collections.Generic;
using QuaneRel.Common.Shared;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;

namespace QuaneRel.Common.GameBalance.Chest
{
    public class ChestContent
    {
        public ChestType ChestType { get; set; }

        public double Coins { get; set; }

        public int TierId { get; set; }

        public HashSet<ChestAbility> Abilities { get; set; }

        public IList<ChestSlotState> SlotStates { get; set; }

        public virtual bool IsLocked { get; set; }

        public override string ToString()
        {
            // Prints the ability count, or NONE when the set is null.
            return string.Format("ChestContent c:{0}, {1}({2}), l:{3}, Abilities:{4}", Coins, ChestType.Name, ChestType.Id, IsLocked, Abilities == null? "NONE" : Abilities.Count.ToString());
        }
    }
}
