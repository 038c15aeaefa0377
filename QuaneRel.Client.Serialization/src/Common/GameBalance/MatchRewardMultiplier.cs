/*
 * Holds one float multiplier for each match reward kind, applied per lootable, as filled by
 * MatchBalance; serializable for the universal client model.
 */
namespace QuaneRel.Common.GameBalance
{
    using System;
    using AqlaSerializer;

    [Serializable]
    [SerializableType(ModelId = AModelId.UniversalClientModel)]
    public struct MatchRewardMultiplier
    {
        public float PlayerXPMultiplier { get; set; }

        public float CharacterXPMultiplier { get; set; }

        public float GoldMultiplier { get; set; }

        public float CoinsMultiplier { get; set; }

        public float PotionsMultiplier { get; set; }
    }
}
