// Stand-in for NData's NguiItemsSourceBinding: shows a collection as one item view per item, made
// from an item template under this object, and keeps the views and the selection in step with it.
using System.Collections.Generic;
using EZData;
using UnityEngine;
using UnityEngine.UI;

public class NguiItemsSourceBinding : NguiBinding
{
    [SerializeField]
    protected NguiListItemTemplate _itemTemplate;

    protected Collection _collection;
    protected bool _isCollectionSelecting;
    protected ScrollRect _scrollRect;

    private readonly List<GameObject> _views = new List<GameObject>();
    private readonly Stack<GameObject> _cachedViews = new Stack<GameObject>();

    public override void Awake()
    {
        base.Awake();
        if (_itemTemplate == null)
        {
            _itemTemplate = GetComponentInChildren<NguiListItemTemplate>(true);
        }
    }

    protected override void Bind()
    {
        base.Bind();
        // a context set on the scene's root before this view woke binds it at once
        if (_itemTemplate == null)
        {
            Awake();
        }
        var context = GetContext(Path);
        _collection = context == null ? null : context.FindCollection(Path, this);
        if (_collection == null)
        {
            return;
        }
        _collection.OnItemInsert += OnItemInsert;
        _collection.OnItemRemove += OnItemRemove;
        _collection.OnItemsClear += OnItemsClear;
        _collection.OnSelectionChange += OnCollectionSelectionChange;
        OnItemsClear();
        for (var i = 0; i < _collection.ItemsCount; i++)
        {
            OnItemInsert(i, _collection.GetBaseItem(i));
        }
        OnCollectionSelectionChange();
    }

    protected override void Unbind()
    {
        if (_collection != null)
        {
            _collection.OnItemInsert -= OnItemInsert;
            _collection.OnItemRemove -= OnItemRemove;
            _collection.OnItemsClear -= OnItemsClear;
            _collection.OnSelectionChange -= OnCollectionSelectionChange;
            _collection = null;
        }
        base.Unbind();
    }

    public void RemoveItem(Context item)
    {
        if (_collection != null)
        {
            _collection.RemoveItem(item);
        }
    }

    protected virtual void OnItemInsert(int position, Context item)
    {
        GameObject view;
        if (_cachedViews.Count > 0)
        {
            view = _cachedViews.Pop();
            view.SetActive(true);
            view.GetComponent<NguiItemDataContext>().SetContext(item);
        }
        else
        {
            view = _itemTemplate.Instantiate(item, position);
            view.transform.SetParent(transform, false);
            view.GetComponent<NguiItemDataContext>().ItemsSource = this;
        }
        _views.Insert(position, view);
    }

    protected virtual void OnItemRemove(int position)
    {
        var view = _views[position];
        _views.RemoveAt(position);
        Release(view);
    }

    protected virtual void OnItemsClear()
    {
        foreach (var view in _views)
        {
            Release(view);
        }
        _views.Clear();
    }

    /// <summary>
    /// A collection that caches its elements keeps the view, hidden, for a later item.
    /// </summary>
    private void Release(GameObject view)
    {
        if (_collection != null && _collection.CacheElements)
        {
            view.SetActive(false);
            _cachedViews.Push(view);
        }
        else
        {
            Destroy(view);
        }
    }

    /// <summary>
    /// An item view was chosen: its item becomes the collection's selection.
    /// </summary>
    public virtual void OnSelectionChange(GameObject selectedObject)
    {
        if (_collection == null || _isCollectionSelecting)
        {
            return;
        }
        _isCollectionSelecting = true;
        _collection.SelectItem(_views.IndexOf(selectedObject));
        _isCollectionSelecting = false;
    }

    protected virtual void OnCollectionSelectionChange()
    {
        for (var i = 0; i < _views.Count; i++)
        {
            _views[i].GetComponent<NguiItemDataContext>().SetSelected(i == _collection.SelectedIndex);
        }
    }

    /// <summary>
    /// Scrolls the list back to its top-left.
    /// </summary>
    protected virtual void NormalizeScrollRect()
    {
        if (_scrollRect != null)
        {
            _scrollRect.normalizedPosition = new Vector2(0, 1);
        }
    }
}
