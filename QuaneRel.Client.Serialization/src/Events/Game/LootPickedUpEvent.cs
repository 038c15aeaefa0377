/*
 * Reports what a loot pickup granted. This covers coins, gold, experience, character experience,
 * hit points, potions, four bonus multipliers, a power-up id and an optional buff name, each under
 * its own member code. The loot kind travels as a raw byte.
 */
using AqlaSerializer;
using System;
using System.Xml.Serialization;
using QuaneRel.InGame.Lootable;
using QuaneRel.Shared;
using Lite.Events;

namespace QuaneRel.Events.Game
{
    public class LootPickedUpEvent : LiteEventBase
    {
        [DataMember(Code = 1)]
        public int CoinsAdded { get; set; }

        [DataMember(Code = 2)]
        public int GoldAdded { get; set; }

        [DataMember(Code = 3)]
        public float BonusAccelerationK { get; set; }

        [DataMember(Code = 4)]
        public float BonusSuperJumpK { get; set; }

        [DataMember(Code = 5)]
        public float BonusPowerK { get; set; }

        [DataMember(Code = 6)]
        public float BonusProtectionK { get; set; }

        [DataMember(Code = 8)]
        public int XPAdded { get; set; }

        [DataMember(Code = 9)]
        public int HPAdded { get; set; }

        [DataMember(Code = 10)]
        public int PotionAdded { get; set; }

        [DataMember(Code = 11)]
        public byte Type { get; set; }
        /// <summary>
        /// Not serialized; it casts Type to LootableObjectType on every read without a range check,
        /// so a byte outside the enum comes through as an unnamed enum value.
        /// </summary>
        public LootableObjectType TypeCasted => (LootableObjectType)Type;

        [DataMember(Code = 12)]
        public int PowerUpId { get; set; }
        [DataMember(Code = 13)]
        public int CharacterXPAdded { get; set; }

        [DataMember(Code = 14, IsOptional = true)]
        public string BuffName { get; set; }
    }
}
