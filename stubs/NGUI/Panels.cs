// Stand-in for NGUI's panels, scroll views and grids: plain state holders, as nothing is drawn.
using UnityEngine;

public class UIPanel : UIWidgetContainer
{
    public class AnchorPoint
    {
        public int absolute;
    }

    public Vector4 baseClipRegion;
    public Vector2 clipOffset;
    public readonly AnchorPoint topAnchor = new AnchorPoint();
    public readonly AnchorPoint bottomAnchor = new AnchorPoint();

    public Vector4 finalClipRegion
    {
        get { return new Vector4(baseClipRegion.x + clipOffset.x, baseClipRegion.y + clipOffset.y, baseClipRegion.z, baseClipRegion.w); }
    }

    // a panel with no clip region shows the whole screen
    private bool Clipped
    {
        get { return baseClipRegion.z > 0f && baseClipRegion.w > 0f; }
    }

    public float width
    {
        get { return Clipped ? baseClipRegion.z : Screen.width; }
    }

    /// <summary>
    /// Whether the world position falls inside the clip region.
    /// </summary>
    public bool IsVisible(Vector3 worldPos)
    {
        if (!Clipped)
        {
            return true;
        }
        var local = transform.InverseTransformPoint(worldPos);
        var clip = finalClipRegion;
        return Mathf.Abs(local.x - clip.x) <= clip.z * 0.5f && Mathf.Abs(local.y - clip.y) <= clip.w * 0.5f;
    }
}

public class UIScrollView : UIWidgetContainer
{
    public bool restrictWithinPanel = true;
    public Vector2 dragAmount;

    public UIPanel panel
    {
        get
        {
            var found = GetComponent<UIPanel>();
            return found != null ? found : gameObject.AddComponent<UIPanel>();
        }
    }

    public void SetDragAmount(float x, float y, bool updateScrollbars)
    {
        dragAmount = new Vector2(x, y);
    }

    /// <summary>
    /// Brings the scroll position back within its range along the asked axes; true if it moved.
    /// </summary>
    public bool RestrictWithinBounds(bool instant, bool horizontal, bool vertical)
    {
        var restricted = new Vector2(horizontal ? Mathf.Clamp01(dragAmount.x) : dragAmount.x, vertical ? Mathf.Clamp01(dragAmount.y) : dragAmount.y);
        if (restricted == dragAmount)
        {
            return false;
        }
        SetDragAmount(restricted.x, restricted.y, false);
        return true;
    }

    public void ResetPosition()
    {
        SetDragAmount(0f, 0f, false);
    }

    /// <summary>
    /// There are no scroll bars to draw.
    /// </summary>
    public void UpdateScrollbars(bool recalculateBounds)
    {
    }
}

public class UIGrid : UIWidgetContainer
{
    public enum Arrangement
    {
        Horizontal,
        Vertical
    }

    public Vector3 minPosition;
    public Vector3 maxPosition;

    /// <summary>
    /// The bounds of the children's local positions.
    /// </summary>
    public void SetMinMaxPositions()
    {
        minPosition = maxPosition = Vector3.zero;
        for (var i = 0; i < transform.childCount; i++)
        {
            var p = transform.GetChild(i).localPosition;
            minPosition = i == 0 ? p : new Vector3(Mathf.Min(minPosition.x, p.x), Mathf.Min(minPosition.y, p.y), Mathf.Min(minPosition.z, p.z));
            maxPosition = i == 0 ? p : new Vector3(Mathf.Max(maxPosition.x, p.x), Mathf.Max(maxPosition.y, p.y), Mathf.Max(maxPosition.z, p.z));
        }
    }
}

public class UICenterOnChild : UIWidgetContainer
{
    public GameObject centeredObject;

    public void CenterOn(Transform target)
    {
        centeredObject = target == null ? null : target.gameObject;
    }
}

public class SpringPanel : MonoBehaviour
{
    public Vector3 target;
    public float strength;

    /// <summary>
    /// Puts the panel at the position straight away.
    /// </summary>
    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        var spring = go.GetComponent<SpringPanel>();
        if (spring == null)
        {
            spring = go.AddComponent<SpringPanel>();
        }
        spring.target = pos;
        spring.strength = strength;
        go.transform.localPosition = pos;
        return spring;
    }
}
