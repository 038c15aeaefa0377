/*
 * Leaderboard recycling grid that also manages a separate player row, PlayerItemTransform, pinned
 * above or below the list. After each wrap pass it collects the rows inside the panel, and when
 * the last visible row changes it checks whether the row whose Number equals playerNumber is among
 * them. If that row is visible, the pinned row is hidden and the clip region grows by one cell
 * over its space; if not, the pinned row is shown and the original region restored. The class is
 * marked obsolete with error set, so any code that references it fails to compile.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Obsolete("This class is obsolete. Use a pair FooterGridLayoutGroup + NGUIItemSourceBinding instead.", true)]
public class UILeaderboardGrid : UICycleGrid
{
    /// <summary>
    /// Defaults to 0, so no non-negative count is below it and RecalculateHeight takes the wrapping
    /// branch until this is raised.
    /// </summary>
    public int MaxCount = 0;

    public System.Action Updated = () => { };

    /// <summary>
    /// Tracks whether the pinned player row is shown; it starts true and only SwitchClippingZone
    /// changes it.
    /// </summary>
    private bool playerItemIsShowed = true;

    /// <summary>
    /// Clip region captured in Start; SwitchClippingZone either restores it or grows it from it.
    /// </summary>
    private Vector4 defaultClipping;

    /// <summary>
    /// Rank that is compared with each visible row's Number text.
    /// </summary>
    private int playerNumber = 10;

    /// <summary>
    /// Turns the per-frame visible-row tracking on or off; ManualyTogglePlayerItem sets it together
    /// with the pinned row's state.
    /// </summary>
    private bool ApplyFooterFeature = true;

    private bool firstDragApply = true;

    public enum PlayerItemPosition
    {
        Bottom,
        Top
    }

    public PlayerItemPosition playerItemPosition;
    public Transform PlayerItemTransform;
    private Transform preEndChild;

    private List<Transform> visibleItems;
    /// <summary>
    /// Vertical world distance between adjacent rows, measured on first use and reused while
    /// non-zero.
    /// </summary>
    private float distanceBetwenItems;


    private bool DisableCycle { get; set; }

    #region region Virtual functions

    protected override void Start()
    {
        defaultClipping = ScrollView.panel.baseClipRegion;
        // Wrapping stays off until RecalculateHeight receives a count of at least MaxCount.
        DisableCycle = true;

        // Without a pinned row, the footer behaviour is switched off entirely.
        if (PlayerItemTransform == null)
        {
            ManualyTogglePlayerItem(false);
        }
        else
        {
            CheckPlayerItemPosition();
        }
    }

    [ContextMenu("check")]
    public void CheckPlayerItemPosition()
    {
        // Compares world heights: a pinned row above the grid's origin counts as Top, anything
        // else as Bottom.
        playerItemPosition = PlayerItemTransform.position.y > transform.position.y
            ? PlayerItemPosition.Top
            : PlayerItemPosition.Bottom;
    }

    public void SetPlayerNumber(int num)
    {
        playerNumber = num;
    }

    protected override void Update()
    {
        ScrollView.restrictWithinPanel = DisableCycle || IsFirst || IsLast;

        if (DisableCycle)
            return;

        if (Childs.Count <= 1)
            return;

        // Uses the same thresholds and one-cell shifts as UIFriendsGrid.Update.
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

        if (Updated != null)
            Updated();

        // Runs after the wrap step, so the visible set reflects this frame's item positions.
        if (ApplyFooterFeature)
            VisibleItemHandling();
    }

    private void VisibleItemHandling()
    {
        if (distanceBetwenItems == 0)
        {
            // Assumes Childs[0] and Childs[1] are adjacent rows; Update has already returned when
            // fewer than two rows exist.
            distanceBetwenItems = Mathf.Abs(Childs[0].position.y - Childs[1].position.y);
        }

        // Rebuilt on every call and holds rows in Childs order.
        visibleItems = new List<Transform>(8);

        foreach (var child in Childs)
        {
            Vector3 visibleCheckPosition = child.position;
            // The probe point moves half a row toward the pinned row's side, so a row at that edge
            // counts only once the offset point is inside the panel.
            if (playerItemPosition == PlayerItemPosition.Bottom)
            {
                visibleCheckPosition.y -= distanceBetwenItems * .5f;
            }
            else
            {
                visibleCheckPosition.y += distanceBetwenItems * .5f;
            }

            if (ScrollView.panel.IsVisible(visibleCheckPosition))
            {
                visibleItems.Add(child);
            }
        }

        // The player-row check runs only when the last visible row changes, not on every frame.
        if (preEndChild == null || preEndChild != visibleItems.LastOrDefault())
        {
            preEndChild = visibleItems.LastOrDefault();
            CheckingPlayerItem();
        }
    }

    public void CheckingPlayerItem()
    {
        // No row is visible, so there is nothing to compare.
        if (preEndContext == null)
            return;

        bool playerItemIsVisible = false;

        foreach (var item in visibleItems)
        {
            string placeholderText =
                "dfkjgfdjghdfkjghsdkjghjdfshgdsfkjhgjkdshj gkhdsfjkghdsfjkghdjsfhg\n sdafsdaf\n";

            NguiItemDataContext script = item.GetComponent<NguiItemDataContext>();
            TableSellInfoContext template = script.GetContext<TableSellInfoContext>();

            // A visible row without a TableSellInfoContext or without a Number ends the check and
            // leaves the pinned row unchanged.
            if (template == null)
            {
                return;
            }
            if ((template.Number) == null)
            {
                return;
            }
            // int.Parse throws a FormatException when Number is not numeric text.
            int sendId = int.Parse(template.Number);

            if (sendId != playerNumber)
            {
                continue;
            }

            playerItemIsVisible = true;
            break;
        }

        // The pinned row is shown only when the player's own row is off-screen and hidden when it
        // is visible; when the states already match, nothing changes.
        if (playerItemIsVisible == false && playerItemIsShowed == false)
        {
            SwitchClippingZone(true);
        }
        else if (playerItemIsVisible == true && playerItemIsShowed == true)
        {
            SwitchClippingZone(false);
        }
    }

    /// <summary>
    /// true shows the pinned row and restores the default clip region; false hides it and, when a
    /// pinned row exists, grows the region one cell toward its side. E.g. default (0, 0, w, 600)
    /// with cellHeight 100 and Bottom becomes (0, -50, width, 700): the top edge stays at 300 and
    /// the bottom edge moves from -300 to -400.
    /// </summary>
    [ContextMenu("SwitchClippingZone")]
    void SwitchClippingZone(bool state)
    {
        if (PlayerItemTransform != null)
        {
            PlayerItemTransform.gameObject.SetActive(state);
        }

        playerItemIsShowed = state;

        float height = defaultClipping.w + cellHeight;
        float width = ScrollView.panel.width;
        float vPos = defaultClipping.y +
                     (cellHeight * .5f) * (playerItemPosition == PlayerItemPosition.Bottom ? -1 : 1);
        float hPos = defaultClipping.x;

        ScrollView.panel.baseClipRegion = state == false && PlayerItemTransform != null
            ? new Vector4(hPos, vPos, width, height)
            : defaultClipping;

        //simple resolution for correct showing player item clipping
        if (firstDragApply && playerItemIsShowed == false)
        {
            // Runs at most once per instance, since firstDragApply is cleared right after.
            ScrollView.SetDragAmount(0.0f, -10.0f, false);
            firstDragApply = false;
        }
    }

    #endregion

    /// <summary>
    /// Works like the other grids' RecalculateHeight, except that with fewer than MaxCount rows the
    /// bottom anchor is capped at the default clip height and the pinned row is turned off.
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
                // E.g. with cellHeight 100 and a default height of 600, 4 rows give a bottom
                // anchor of -400, while 8 rows are capped at -600.
                ScrollView.panel.topAnchor.absolute = -cellHeight;
                //when we limited clip zone to show player item
                //there is minimal clip zone
                ScrollView.panel.bottomAnchor.absolute = cellHeight * count <= defaultClipping.w
                    ? -cellHeight * count
                    : (int)(-defaultClipping.w);
            }

            DisableCycle = true;
            ManualyTogglePlayerItem(false);
        }
        else
        {
            ScrollView.panel.topAnchor.absolute = -cellHeight;
            ScrollView.panel.bottomAnchor.absolute = -cellHeight * MaxCount;
            DisableCycle = false;
        }

        ResetScroll();
        ScrollView.ResetPosition();
    }


    /// <summary>
    /// Context of the last visible row, or null when no row is visible.
    /// </summary>
    private TableSellInfoContext preEndContext
    {
        get
        {
            if (preEndChild == null)
            {
                return null;
            }

            NguiItemDataContext holder = preEndChild.GetComponent<NguiItemDataContext>();

            TableSellInfoContext context = holder.GetContext<TableSellInfoContext>();
            return context;
        }
    }

    private int preEndRank
    {
        get { return System.Convert.ToInt32(preEndContext.Number); }
    }

    /// <summary>
    /// Shows or hides the pinned row, sets footer tracking to match, then snaps the content back
    /// inside the panel vertically at once.
    /// </summary>
    public void ManualyTogglePlayerItem(bool state)
    {
        SwitchClippingZone(state);
        ApplyFooterFeature = state;
        ScrollView.RestrictWithinBounds(true, false, true);
    }
}
