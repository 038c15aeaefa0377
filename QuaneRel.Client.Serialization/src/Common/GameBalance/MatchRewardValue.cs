/*
 * Holds the amount of each reward kind granted by a match. Fields left unset stay 0, so a default
 * value means no reward. Serializable for the universal client model.
 */
namespace QuaneRel.Common.GameBalance
{
    using System;
    using AqlaSerializer;

    [Serializable]
    [SerializableType(ModelId = AModelId.UniversalClientModel)]
    public struct MatchRewardValue
    {
        public int PlayerXP { get; set; }
        public int CharacterXP { get; set; }
        public int Gold { get; set; }
        public int Coins { get; set; }
        public int PotionsGained { get; set; }
    }
}
