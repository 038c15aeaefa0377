using QuaneRel.Db.Model.Entities.Static;

namespace QuaneRel.Utils
{
    /// <summary>
    /// A card that shows one reward; RewardParser fills its display fields from what it grants.
    /// </summary>
    public interface IRewardView
    {
        string Name { get; set; }
        string Description { get; set; }

        /// <summary>
        /// Null when the reward gives no coins, likewise Crystals and Chest.
        /// </summary>
        int? Coins { get; }
        int? Crystals { get; }
        string Chest { get; }
        Reward Reward { get; }

        int RewardValue { get; set; }
        string RewardSprite { get; set; }
        string CurrencySprite { get; set; }
        bool CurrencyVisible { get; set; }
    }
}
