/*
 * Describes a bundle of grants: Gold, Coins, XP, VIP days, potions and potion slots, ability
 * bonuses, an Amulet, and unlock and goblet flags. DailyBonus, DailyBonusChestContent and
 * TournamentReward hold references to it, and the class itself has no logic. The nullable class
 * ids keep null distinct from a class id of 0.
 */
using System;
#pragma warning disable 618 // Use of obsolete

namespace QuaneRel.Db.Model.Entities.Static
{
    [AqlaSerializer.SerializableType(ModelId = (AModelId)3), Serializable]
    public class Reward
    {
        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        public virtual int Gold { get; set; }

        public virtual int Coins { get; set; }

        public virtual int XP { get; set; }

        public virtual int DaysOfVip { get; set; }

        public virtual int AbilityId { get; set; }

        /// <summary>
        /// Nullable, so "not set" stays distinct from id 0.
        /// </summary>
        public virtual int? UnlockClassId { get; set; }

        public virtual int Potions { get; set; }

        public virtual int AdditionalPotionSlots { get; set; }

        public virtual int AdditionalPotionSlotsTime { get; set; }

        public virtual bool BonusRefill { get; set; }

        public virtual Amulet Amulet { get; set; }

        [Obsolete("Not used, all items are added at start")]
        public virtual Item Item { get; set; }

        public virtual bool NextCharacterUnlock { get; set; }

        /// <summary>
        /// Если clasId not null - только для указанного класса
        /// иначе для всех
        /// </summary>
        public virtual int SomeAbilityBonusUsages { get; set; }

        public virtual int? SomeAbilityBonusUsagesClassId { get; set; }

        public virtual int SomeAbilityBoostTime { get; set; }

        /// <summary>
        /// Nullable like SomeAbilityBonusUsagesClassId. Only its name pairs it with
        /// SomeAbilityBoostTime, because no code here links the two.
        /// </summary>
        public virtual int? SomeAbilityBoostTimeClassId { get; set; }

        public virtual int AbilityBonusSlotTime { get; set; }

        public virtual bool TournamentGoblet { get; set; }
    }
}
