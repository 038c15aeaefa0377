/*
 * Tags a clickable object with a map name; mouse-up does nothing.
 */
using UnityEngine;
namespace QuaneRel.MapSelection {
public class MapTrigger : MonoBehaviour {
public string MapName;
void OnMouseUp()
{
}
}
}
