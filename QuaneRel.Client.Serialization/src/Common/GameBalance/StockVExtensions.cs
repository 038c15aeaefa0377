using Aqla.DtoHelpers;

namespace QuaneRel.Common.GameBalance
{
    public static class StockVExtensions
    {
        /// <summary>
        /// The ref holds its own copy, so later changes to the caller's StockV do not reach it.
        /// </summary>
        public static Ref<StockV> CloneAndMakeRef(this StockV stock)
        {
            return new Ref<StockV>(stock);
        }
    }
}
