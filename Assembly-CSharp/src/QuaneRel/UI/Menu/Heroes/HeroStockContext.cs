namespace QuaneRel.UI.Menu.Heroes
{
    /// <summary>
    /// The stat panels of the heroes screen: the same five panels as the armory's, filled by
    /// StockContext.SetData with the hero's stats before and after the selected armor's upgrade.
    /// </summary>
    public class HeroStockContext : StockContext
    {
    }
}
