using UnityClient.Purchases.Entities;

namespace QuaneRel.UI.Menu.Heroes
{
    /// <summary>
    /// One amulet of the amulet store's list.
    /// </summary>
    public class AmuletContext : EZData.Context
    {
        public AmuletContext(Amulet amulet)
        {
            Amulet = amulet;
        }

        public Amulet Amulet { get; private set; }
    }
}
