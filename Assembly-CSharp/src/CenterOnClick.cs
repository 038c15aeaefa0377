using UnityEngine;

/// <summary>
/// Centers the scroll view of the parent UICenterOnChild on this item.
/// </summary>
public class CenterOnClick : MonoBehaviour
{
    public void Center()
    {
        var center = GetComponentInParent<UICenterOnChild>();
        if (center != null)
        {
            center.CenterOn(transform);
        }
    }

    private void OnClick()
    {
        Center();
    }
}
