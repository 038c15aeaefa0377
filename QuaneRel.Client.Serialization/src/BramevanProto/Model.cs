using QuaneRel;

namespace BramevanProto
{
    /// <summary>
    /// Model id of the stock values of effects.
    /// </summary>
    public static class Model
    {
        public const AModelId StockVId = AModelId.All;
    }
}
