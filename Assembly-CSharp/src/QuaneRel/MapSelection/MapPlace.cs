using UnityEngine;

namespace QuaneRel.MapSelection
{
    /// <summary>
    /// Spot of a map in the 3D map selector.
    /// </summary>
    public class MapPlace : MonoBehaviour
    {
    }
}
