using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Vertical recycling grid: only MaxCount cells exist and, while scrolling, the cell that leaves
/// one edge of the clip region moves to the other edge; the contexts of the cells rotate with
/// them, so the views reuse a fixed set of items for long lists.
/// </summary>
public class UICycleGrid : UIWidgetContainer, ICycleGrid
{
    public int cellHeight = 200;
    public int MaxCount = 12;

    private bool DisableCycle { get; set; }

    protected readonly List<Transform> Childs = new List<Transform>();
    protected readonly List<CycleItemContext> ChildContexts = new List<CycleItemContext>();

    public virtual bool IsFirst { get; set; }

    public virtual bool IsLast { get; set; }

    private UIScrollView _cachedScrollView;

    /// <summary>
    /// The scroll view this grid lies in (the grid's parent).
    /// </summary>
    protected UIScrollView ScrollView
    {
        get
        {
            if (_cachedScrollView == null)
            {
                _cachedScrollView = transform.parent.GetComponent<UIScrollView>();
            }

            return _cachedScrollView;
        }
    }

    private Transform _cachedScrollParent;

    protected Transform scrollParent
    {
        get
        {
            if (_cachedScrollParent == null)
            {
                _cachedScrollParent = ScrollView.transform.parent;
            }

            return _cachedScrollParent;
        }
    }

    public int maxCount
    {
        get { return MaxCount; }
        set { MaxCount = value; }
    }

    protected virtual void Start()
    {
    }

    /// <summary>
    /// Moves the bottom cell above the top one when it has dropped out below the clip region, or
    /// the top cell below the bottom one when it has left above; IsFirst and IsLast stop it at the
    /// ends of the data.
    /// </summary>
    protected virtual void Update()
    {
        ScrollView.restrictWithinPanel = DisableCycle || IsFirst || IsLast;

        if (DisableCycle || Childs.Count <= 1)
        {
            return;
        }

        Transform bottomModel = Childs[Childs.Count - 1];
        Vector4 finalClippingRect = ScrollView.panel.finalClipRegion;
        Vector4 baseClippingRect = ScrollView.panel.baseClipRegion;
        Vector3 modelLocalPosition = scrollParent.worldToLocalMatrix.MultiplyPoint3x4(bottomModel.position);

        if (modelLocalPosition.y < -(finalClippingRect.w / 2 + cellHeight - cellHeight * .2f) + baseClippingRect.y &&
            IsFirst == false)
        {
            Childs.Remove(bottomModel);
            bottomModel.localPosition = Childs[0].localPosition + new Vector3(0, cellHeight);
            Childs.Insert(0, bottomModel);
            MoveContext(Childs.Count - 1, 0);

            ChildContexts[0].OnItemMove(Childs.Count - 1, 0);
        }
        else if (modelLocalPosition.y > -(finalClippingRect.w / 2 - cellHeight * .22f) + baseClippingRect.y &&
                 IsLast == false)
        {
            Transform model = Childs[0];
            Childs.RemoveAt(0);
            model.localPosition = Childs[Childs.Count - 1].localPosition - new Vector3(0, cellHeight);
            Childs.Add(model);
            MoveContext(0, Childs.Count - 1);

            ChildContexts[Childs.Count - 1].OnItemMove(0, Childs.Count - 1);
        }
    }

    /// <summary>
    /// Fewer items than MaxCount give a panel of exactly count rows and no recycling; otherwise the
    /// panel spans MaxCount rows and recycles.
    /// </summary>
    public void RecalculateHeight(int count)
    {
        if (count < MaxCount)
        {
            ScrollView.panel.topAnchor.absolute = count == 0 ? 0 : -cellHeight;
            ScrollView.panel.bottomAnchor.absolute = -cellHeight * count;
            DisableCycle = true;
        }
        else
        {
            ScrollView.panel.topAnchor.absolute = -cellHeight;
            ScrollView.panel.bottomAnchor.absolute = -cellHeight * MaxCount;
            DisableCycle = false;
        }

        ScrollView.ResetPosition();
        ResetScroll();
    }

    /// <summary>
    /// Moves one context so that ChildContexts stays in the order of Childs.
    /// </summary>
    protected void MoveContext(int from, int to)
    {
        CycleItemContext context = ChildContexts[from];
        ChildContexts.RemoveAt(from);
        ChildContexts.Insert(to, context);
    }

    /// <summary>
    /// Rebuilds Childs and ChildContexts from the children in sibling order and stacks the cells
    /// one cellHeight apart.
    /// </summary>
    public virtual void Reposition()
    {
        Childs.Clear();
        ChildContexts.Clear();

        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            child.localPosition = new Vector3(0, -cellHeight * i, child.localPosition.z);
            Childs.Add(child);

            if (Application.isPlaying)
            {
                ChildContexts.Add(child.GetComponent<NguiItemDataContext>().GetContext<CycleItemContext>());
            }
        }
    }

    protected void ResetScroll()
    {
        ScrollView.SetDragAmount(0.0f, 0.0f, false);
        ScrollView.UpdateScrollbars(true);
    }
}
