/*
 * Recycling NGUI grid: Reposition lays out the child items on equal-sized cells, and as the parent
 * UIScrollView is dragged, Update moves the item that left the visible area to the opposite end,
 * so a few objects can show a longer list. Childs and ChildContexts stay index-aligned and rotate
 * together, and the moved item's context receives its old and new index through OnItemMove.
 * RecalculateHeight sizes the panel from an item count and switches wrapping off when fewer than
 * maxCount items exist. IsFirst and IsLast each block wrapping in one direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class UIExtendedCycleGrid : UIWidgetContainer, ICycleGrid
{
    /// <summary>
    /// When true, Reposition ends by scrolling back to the start.
    /// </summary>
    [Space(20)] public bool resetScrollAfterReposition;

    public int cellHeight = 200;
    public int cellWidth = 200;
    public int MaxCount = 12;
    public UIGrid.Arrangement direction = UIGrid.Arrangement.Vertical;

    [Tooltip("0 - no limit. Work only with Horizontal direction")]
    public int columns = 0;

    /// <summary>
    /// Called after every HandleDefault pass, whether or not an item moved; the empty default lets
    /// it be invoked directly.
    /// </summary>
    public Action Updated = () => { };

    /// <summary>
    /// Set only by RecalculateHeight; it starts false, so wrapping is active until a count below
    /// maxCount is given.
    /// </summary>
    private bool DisableCycle { get; set; }

    /// <summary>
    /// Children in display order from first to last; index i here matches index i in ChildContexts.
    /// </summary>
    protected readonly List<Transform> Childs = new List<Transform>();
    protected readonly List<CycleItemContext> ChildContexts = new List<CycleItemContext>();

    /// <summary>
    /// When true, moving the last item to the front is blocked and the scroll view is kept within
    /// the panel.
    /// </summary>
    public virtual bool IsFirst { get; set; }

    /// <summary>
    /// When true, moving the first item to the end is blocked and the scroll view is kept within
    /// the panel.
    /// </summary>
    public virtual bool IsLast { get; set; }

    private UIScrollView _cachedScrollView;

    /// <summary>
    /// ScrollView, which belongs to this cycle menu. Is here to not calc it all the time, while update.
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

    private UnityEngine.Transform _cachedScrollParent;

    /// <summary>
    /// Parent of the scroll view's transform, cached on first use; item positions are converted
    /// into its space for the wrap tests.
    /// </summary>
    protected UnityEngine.Transform scrollParent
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

    protected virtual void Start()
    {
    }

    protected virtual void Update()
    {
        // Drag is kept inside the bounds whenever the list cannot wrap further, so the scroll view
        // springs back instead of running past the ends.
        ScrollView.restrictWithinPanel = DisableCycle || IsFirst || IsLast;

        if (DisableCycle)
        {
            return;
        }

        // Wrapping removes one item and then indexes the remaining list, so at least two items are
        // needed.
        if (Childs.Count <= 1)
        {
            return;
        }

        // Both arrangements use the same handler; NewOffset picks the offset for the direction.
        if (direction == UIGrid.Arrangement.Vertical)
        {
            HandleDefault();
        }
        else
        {
            HandleDefault();
        }
    }

    /// <summary>
    /// Checks the last item's height against the clip region and moves at most one item per frame.
    /// </summary>
    private void HandleDefault()
    {
        Transform bottomModel = Childs[Childs.Count - 1];
        if (scrollParent == null || bottomModel == null || ScrollView == null)
        {
            return;
        }

        Vector4 finalClippingRect = ScrollView.panel.finalClipRegion;
        Vector4 baseClippingRect = ScrollView.panel.baseClipRegion;

        // The last item's world position is converted into scrollParent's local space before it is
        // compared with the clip-region thresholds.
        Vector3 modelLocalPosition = scrollParent.worldToLocalMatrix.MultiplyPoint3x4(bottomModel.position);

        // The lower threshold lies 0.8 cells below the clip region's bottom edge. With an 800-tall
        // region, cellHeight 200 and base y 0 it is -(400 + 200 - 40) = -560, and once the last
        // item drops below it, that item goes above the first.
        if (modelLocalPosition.y < -(finalClippingRect.w / 2 + cellHeight - cellHeight * .2f) + baseClippingRect.y &&
            IsFirst == false)
        {
            Childs.Remove(bottomModel);
            // NewOffset reads Childs[0], which is now the old first item because the moved item
            // was removed beforehand.
            bottomModel.localPosition = Childs[0].localPosition + NewOffset(false);
            Childs.Insert(0, bottomModel);
            // Contexts are rotated the same way, so indexes match Childs again before the moved
            // item's context is notified.
            MoveContext(Childs.Count - 1, 0);

            ChildContexts[0].OnItemMove(Childs.Count - 1, 0);
        }
        else if (modelLocalPosition.y > -(finalClippingRect.w / 2 - cellHeight * .22f) + baseClippingRect.y &&
                 IsLast == false)
        {
            // The upper threshold is 0.22 cells above the bottom edge (-356 in the same example).
            // The 1.02-cell gap between the two tests is wider than one cell, so a single move
            // cannot trigger the opposite move on the next frame.
            Transform model = Childs[0];

            Childs.RemoveAt(0);
            // The item is placed one step after the old last item, which is now Childs[Count - 1].
            model.localPosition = Childs[Childs.Count - 1].localPosition + NewOffset(true);
            Childs.Add(model);
            MoveContext(0, Childs.Count - 1);

            ChildContexts[Childs.Count - 1].OnItemMove(0, Childs.Count - 1);
        }

        Updated();
    }

    /// <summary>
    /// Returns the offset from the current end item to the slot beyond it: upToDown true places
    /// after the last item, false before the first. In Vertical mode, or with no column limit, the
    /// offset is one cellHeight down or up.
    /// </summary>
    private Vector3 NewOffset(bool upToDown)
    {
        Vector3 result;
        if (direction == UIGrid.Arrangement.Vertical || columns == 0)
        {
            result = new Vector3(0, cellHeight, 0) * (upToDown ? -1 : 1);
        }
        else
        {
            var current = upToDown ? Childs[Childs.Count - 1].localPosition : Childs[0].localPosition;

            if (upToDown)
            {
                // While the row is not full the offset steps one cell right. With columns 3 and
                // cellWidth 200, a last item at x 400 fails 400 > 400, so the next slot wraps to x
                // 0 one row lower.
                if (cellWidth * (columns - 1) > current.x)
                {
                    result = new Vector3(cellWidth, 0);
                }
                else
                {
                    result = new Vector3(-cellWidth * (columns - 1), -cellHeight);
                }
            }
            else
            {
                // Before the first item, the offset steps one cell left, or from column 0 jumps to
                // the last column of the row above.
                if (current.x > 0)
                {
                    result = new Vector3(-cellWidth, 0);
                }
                else
                {
                    result = new Vector3(cellWidth * (columns - 1), cellHeight);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Anchors the panel to count cells, or to maxCount cells when there are at least that many,
    /// and turns wrapping off when every item fits. E.g. cellHeight 200, count 5 and maxCount 12
    /// give a top anchor of -200, a bottom anchor of -1000, and cycling disabled.
    /// </summary>
    public void RecalculateHeight(int count)
    {
        if (count < maxCount)
        {
            if (count == 0)
            {
                // An empty list collapses both anchor offsets to zero.
                ScrollView.panel.topAnchor.absolute = 0;
                ScrollView.panel.bottomAnchor.absolute = 0;
            }
            else
            {
                ScrollView.panel.topAnchor.absolute = -cellHeight;
                ScrollView.panel.bottomAnchor.absolute = -cellHeight * count;
            }

            DisableCycle = true;
        }
        else
        {
            ScrollView.panel.topAnchor.absolute = -cellHeight;
            ScrollView.panel.bottomAnchor.absolute = -cellHeight * maxCount;
            DisableCycle = false;
        }

        // Once the panel size has changed, the content is re-clamped and scrolled back to the
        // start.
        ScrollView.ResetPosition();
        ResetScroll();
    }

    /// <summary>
    /// Moves one context entry to a new index; callers pass the same from and to as the matching
    /// Childs move.
    /// </summary>
    protected void MoveContext(int from, int to)
    {
        CycleItemContext context = ChildContexts[from];
        ChildContexts.RemoveAt(from);
        ChildContexts.Insert(to, context);
    }

    [ContextMenu("Execute")]
    public virtual void Reposition()
    {
        Childs.Clear();
        ChildContexts.Clear();

        // With Horizontal and columns 3, children land at (0,0), (200,0), (400,0), (0,-200) and so
        // on. Other directions fill columns downward and start a new column to the right after
        // every columns items. With columns 0 nothing wraps, which gives a single line.
        int rowIndex = 0;
        int columnIndex = 0;

        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);

            //Calculating new position for transform.
            var newPosition = direction != UIGrid.Arrangement.Horizontal
                ? new Vector3(cellWidth * rowIndex, -cellHeight * columnIndex, child.localPosition.z)
                : new Vector3(cellWidth * columnIndex, -cellHeight * rowIndex, child.localPosition.z);
            child.localPosition = newPosition;
            Childs.Add(child);

            columnIndex++;
            if (columnIndex >= columns && columns > 0)
            {
                columnIndex = 0;
                rowIndex++;
            }

            #region Late Init Logic

            // Contexts are gathered only in play mode, so an edit-mode Execute leaves
            // ChildContexts empty while Childs is filled. Each child is expected to carry an
            // NguiItemDataContext that holds a CycleItemContext.
            if (Application.isPlaying)
            {
                var contextHolder = child.GetComponent<NguiItemDataContext>();
                var ctx = contextHolder.GetContext<CycleItemContext>();
                ChildContexts.Add(ctx);
            }

            #endregion
        }

        if (resetScrollAfterReposition)
            ResetScroll();
    }

    #region EXTENDED CYCLE MENU

    /// <summary>
    /// Alias of the serialized MaxCount field.
    /// </summary>
    public int maxCount
    {
        get { return MaxCount; }
        set { MaxCount = value; }
    }

    /// <summary>
    /// This method allows to reset scrollView using instance. 
    /// Extracting as internal method cause we need to perform it fore different cases. 
    /// </summary>
    protected void ResetScroll()
    {
        // A drag amount of 0,0 puts the content at its start position; the scroll bars are then
        // refreshed with the bounds recalculated.
        ScrollView.SetDragAmount(0.0f, 0.0f, false);
        ScrollView.UpdateScrollbars(true);
    }

    #endregion
}
