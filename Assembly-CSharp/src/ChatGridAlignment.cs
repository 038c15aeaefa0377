/*
 * Shifts a chat grid as it grows: when its anchored y is more than 60 units from zero and its
 * height increases, y drops by the growth, e.g. height 400 to 450 at y -100 gives y -150.
 */
using UnityEngine;

public class ChatGridAlignment : MonoBehaviour
{
    private float _prevHeight;

    private RectTransform tr;

    private void Awake()
    {
        tr = GetComponent<RectTransform>();
    }

    private void OnRectTransformDimensionsChange()
    {
        if (tr == null)
        {
            return;
        }

        var pos = tr.anchoredPosition;
        if (Mathf.Abs(pos.y) > 60f)
        {
            var d = tr.rect.height - _prevHeight;
            if (d > 0)
            {
                tr.anchoredPosition = new Vector2(tr.anchoredPosition.x, tr.anchoredPosition.y - (tr.rect.height - _prevHeight));
            }
        }
        _prevHeight = tr.rect.height;
    }
}
