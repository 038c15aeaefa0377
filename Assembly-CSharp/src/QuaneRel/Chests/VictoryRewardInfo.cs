/*
 * Plain data holder: a coin amount and a UserChest, both freely settable.
 */
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Chests
{
    public class VictoryRewardInfo
    {
        public VictoryRewardInfo()
        {
        }

        public int CoinsReward { get; set; }
        public UserChest VictoryChest { get; set; }
    }
}
