/*
 * Reports what collecting a daily bonus granted: reward ids, day and level, an unlocked class,
 * ability and slot bonuses, and the coins, gold and XP gained.
 */
using QuaneRel.Db.Model;
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Operations.Master
{
    public class CollectDailyBonusResponse
    {
        [DataMember(Code = 0)]
        public int RewardId { get; set; }

        [DataMember(Code = 1)]
        public int ChestRewardId { get; set; }

        [DataMember(Code = 2)]
        public int CoinsCompensation { get; set; }

        [DataMember(Code = 3)]
        public int Day { get; set; }

        [DataMember(Code = 4)]
        public int UnlockedCharacterClassId { get; set; }
        
		[DataMember(Code = 5)]
		public int AddedAbilityBonusUsagesStaticId { get; set; }  
		
		[DataMember(Code = 6)]
		public int AddedAbilityBoostStaticId { get; set; }

		[DataMember(Code = 7)]
		public int BonusSlotsClassId { get; set; }

        [DataMember(Code = 8)]
        public int CurrentPlayerLevel { get; set; }

        [DataMember(Code = 9)]
        public int CoinsGained { get; set; }

        [DataMember(Code = 10)]
        public int GoldGained { get; set; }
        
        [DataMember(Code = 11)]
        public int XPGained { get; set; }
        
        public CollectDailyBonusResponse()
        {
        }

        /// <summary>
        /// Sets only day, reward, chest reward and level. Every other member stays 0 until it is
        /// assigned, and 0 is also how a response says that nothing of that kind was granted.
        /// </summary>
        public CollectDailyBonusResponse(int day, int rewardId, int chestRewardId, int currentPlayerLevel)
        {
            RewardId = rewardId;
            ChestRewardId = chestRewardId;
            CurrentPlayerLevel = currentPlayerLevel;
            Day = day;
        }
    }
}
