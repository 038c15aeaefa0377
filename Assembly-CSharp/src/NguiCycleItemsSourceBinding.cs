/*
 * Creates a GameObject for each item in the bound collection under this transform and tracks them
 * in UsedItems, in the same order as the collection. It keeps UsedItems in step on insert, remove,
 * reorder and clear, and passes selection both ways between objects and the collection. Every
 * insert repositions the cycle grid. It also starts a delayed reset of the scroll rect, which then
 * initializes GridController and raises OnIstantiate.
 */
using System;
using System.Collections.Generic;
using EZData;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[Serializable]
public class NguiCycleItemsSourceBinding : NguiItemsSourceBinding
{
    private ICycleGrid _cycleGrid;
    public QuaneRel.UI.Menu.Tables.LeaderboardsGridController GridController;

    /// <summary>
    /// Index i here must match collection position i. The insert, remove and reorder handlers keep
    /// them aligned.
    /// </summary>
    protected readonly List<GameObject> UsedItems = new List<GameObject>();
    private Dictionary<GameObject, NguiItemDataContext> _cachedChilds = new Dictionary<GameObject, NguiItemDataContext>();
    
    [SerializeField]
    private AllInsantiatedEvent m_onIstantiate = new AllInsantiatedEvent();

    public AllInsantiatedEvent OnIstantiate
    {
        get { return m_onIstantiate; }
        set { m_onIstantiate = value; }
    }

    public override void Awake()
    {
        base.Awake();
        _scrollRect = transform.parent.GetComponent<ScrollRect>();
        _cycleGrid = GetComponent<UICycleGrid>();
        // Prefers a UICycleGrid and falls back to a UIExtendedCycleGrid.
        if (_cycleGrid == null)
        {
            _cycleGrid = GetComponent<UIExtendedCycleGrid>();
        }
    }

    protected override void Bind()
    {
        base.Bind();
        if (_collection == null)
        {
            return;
        }
        _collection.OnItemsReorder += OnItemsReorder;
    }

    protected override void Unbind()
    {
        if (_collection != null)
        {
            _collection.OnItemsReorder -= OnItemsReorder;
        }
        base.Unbind();
    }

    private void OnItemsReorder(int oldPosition, int newPosition)
    {
        // Moving from 0 to 2 turns [A, B, C] into [B, C, A].
        var item = UsedItems[oldPosition];
        UsedItems.RemoveAt(oldPosition);
        UsedItems.Insert(newPosition, item);
    }

    protected override void OnItemInsert(int position, Context item)
    {
        var go = _itemTemplate.Instantiate(item, position);
        go.transform.parent = transform;
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.back;
        // The position is appended to the instance name.
        go.name += position;

        UsedItems.Insert(position, go);
        _cachedChilds.Add(go, go.GetComponent<NguiItemDataContext>());

        // Drag objects with no target are pointed at this container, so dragging an item moves the
        // whole list.
        var dragObjects = go.GetComponentsInChildren<UIDragObject>();
        foreach (var dragObject in dragObjects)
        {
            if (dragObject.target == null)
            {
                dragObject.target = transform;
            }
        }

        var curentDragObjects = go.GetComponents<UIDragObject>();
        foreach (var dragObject in curentDragObjects)
        {
            if (dragObject.target == null)
            {
                dragObject.target = transform;
            }
        }

        // The new item takes its visibility from the nearest parent visibility binding, and is
        // visible if there is none.
        var visibilityBinding = NguiUtils.GetComponentInParentsAs<IVisibilityBinding>(gameObject);
        var newWidgets = NguiUtils.GetComponentsInChildrenAs<IVisibilityBinding>(go);
        foreach (var newWiget in newWidgets)
        {
            newWiget.InvalidateParent();
        }
        var visible = visibilityBinding != null
            ? visibilityBinding.Visible
            : true;

        NguiUtils.SetVisible(go, visible);
        Reposition();
    }

    protected override void OnItemRemove(int position)
    {
        var item = UsedItems[position];
        UsedItems.RemoveAt(position);
        _cachedChilds.Remove(item);
        DestroyImmediate(item);
    }

    protected override void OnItemsClear()
    {
        foreach (var item in UsedItems)
        {
            DestroyImmediate(item);
        }
        UsedItems.Clear();
        _cachedChilds.Clear();


    }

    public override void OnSelectionChange(GameObject selectedObject)
    {
        // The flag prevents re-entry while this call is selecting in the collection.
        if (_collection != null && !_isCollectionSelecting)
        {
            _isCollectionSelecting = true;
            for (int i = 0; i < UsedItems.Count; i++)
            {
                var item = UsedItems[i];
                if (item == selectedObject)
                {
                    _collection.SelectItem(i);
                    break;
                }
            }
            _isCollectionSelecting = false;
        }
    }

    // set selected state on child items
    protected override void OnCollectionSelectionChange()
    {
        for (int i = 0; i < UsedItems.Count; i++)
        {
            var item = UsedItems[i];
            // The lookup relies on every used item having been cached in OnItemInsert.
            var binding = _cachedChilds[item];
            binding.SetSelected(i == _collection.SelectedIndex);
        }
    }

    [ContextMenu("Reposition")]
    public void Reposition()
    {
        if (_cycleGrid != null)
        {
            _cycleGrid.Reposition();
        }
        if (_scrollRect != null)
        {
            // Cancelling first debounces the reset: inserts at 0.0, 0.2 and 0.5 seconds give a
            // single reset at about 1.2 seconds.
            CancelInvoke("NormalizeScrollRect");
            Invoke("NormalizeScrollRect", 0.7f);
        }
    }

    protected override void NormalizeScrollRect()
    {
        // (0, 1) scrolls to the left edge and the top.
        _scrollRect.normalizedPosition = new Vector2(0, 1);
        if (GridController)
        {
            GridController.Init();
        }
        OnIstantiate.Invoke();
    }

    [Serializable]
    public class AllInsantiatedEvent : UnityEvent { } 
}
