/*
 * Wraps a chest-open response together with the chest id it belongs to, and adds lookups of a
 * chest type's tier data by tier id. IsValid tells a value built by the constructor apart from a
 * default one.
 */
using QuaneRel.Common.GameBalance;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Operations.Master;
using System.Linq;

namespace QuaneRel.Client.Chests
{
    public struct ChestOpenResult
    {
        public int ChestId { get; set; }
        public ChestOpenResponse Response { get; set; }
        /// <summary>
        /// A default-constructed value has a null Response, so IsValid is false for it and true for
        /// any value built by the constructor.
        /// </summary>
        public bool IsValid => Response != null;

        public ChestOpenResult(ChestOpenResponseType responseType, int chestId)
        {
            ChestId = chestId;
            Response = new ChestOpenResponse { Response = responseType };
        }
    }
    public static class ChestsExtensions
    {
        /// <summary>
        /// First throws if no tier item carries this tierId.
        /// </summary>
        public static ChestTier Guaranteed(this ChestType chestType, int tierId) => chestType.ChestTierItems.First(g => g.TierId == tierId);

        /// <summary>
        /// Indexes ChestProgressCoefficients directly by tierId, unlike Guaranteed, which searches
        /// for the tier by its TierId.
        /// </summary>
        public static int TotalCountOfCards(this ChestType chestType, int tierId, bool withchance = false) => chestType.ChestProgressCoefficients[tierId].TalentWeight.CountValueWithChance(withchance);
    }
}
