using UnityEngine.UI;

namespace UnityClient.Store
{
    /// <summary>
    /// Horizontal layout of the store's item grid.
    /// </summary>
    public class MyHorizontalLayoutGroup : HorizontalLayoutGroup
    {
    }
}
