/*
 * Vertical recycling grid built on UICycleGrid. Update applies the same wrap thresholds as
 * UIExtendedCycleGrid.HandleDefault but shifts each moved item by exactly one cellHeight up or
 * down. It has its own MaxCount, Updated callback and DisableCycle flag, and RecalculateHeight
 * sets the flag from an item count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class UIFriendsGrid : UICycleGrid
{
    /// <summary>
    /// Item count at or above which the list wraps; 10 by default.
    /// </summary>
    public int MaxCount = 10;
    public Action Updated = () => { };

    /// <summary>
    /// Set only by RecalculateHeight here; until then it is false and wrapping runs.
    /// </summary>
    private bool DisableCycle { get; set; }

    #region region Virtual functions

    protected override void Update()
    {
        ScrollView.restrictWithinPanel = DisableCycle || IsFirst || IsLast;

        if (DisableCycle)
        {
            return;
        }

        if (Childs.Count <= 1)
        {
            return;
        }

        Transform bottomModel = Childs[Childs.Count - 1];
        // The transform checks use Unity's bool conversion, which is false for both null and
        // destroyed objects.
        if (!scrollParent || !bottomModel || ScrollView == null)
        {
            return;
        }

        Vector4 finalClippingRect = ScrollView.panel.finalClipRegion;
        Vector4 baseClippingRect = ScrollView.panel.baseClipRegion;

        Vector3 modelLocalPosition = scrollParent.worldToLocalMatrix.MultiplyPoint3x4(bottomModel.position);

        // When the last item is more than 0.8 cells below the clip bottom, it moves one cell above
        // the first item.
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
            // When the last item has risen past 0.22 cells above the clip bottom, the first item
            // moves one cell below the last.
            Transform model = Childs[0];

            Childs.RemoveAt(0);
            model.localPosition = Childs[Childs.Count - 1].localPosition - new Vector3(0, cellHeight);
            Childs.Add(model);

            MoveContext(0, Childs.Count - 1);

            ChildContexts[Childs.Count - 1].OnItemMove(0, Childs.Count - 1);
        }

        // Updated is a public field and may have been set to null.
        if (Updated != null)
            Updated();
    }

    #endregion

    /// <summary>
    /// Same sizing as UIExtendedCycleGrid.RecalculateHeight but using this class's MaxCount; e.g.
    /// cellHeight 200 and count 3 set the anchors to -200 and -600 and turn wrapping off.
    /// </summary>
    public void RecalculateHeight(int count)
    {
        if (count < MaxCount)
        {
            if (count == 0)
            {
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
            ScrollView.panel.bottomAnchor.absolute = -cellHeight * MaxCount;
            DisableCycle = false;
        }

        ScrollView.ResetPosition();
        ResetScroll();
    }
}
