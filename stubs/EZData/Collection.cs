// Stand-in for NData (EZData) Collection<T>: a list of item contexts with one selected item, telling
// its list bindings of every insert, removal, move, clear and selection change.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EZData
{
    /// <summary>
    /// What a list binding sees of a collection, whatever its item type.
    /// </summary>
    public abstract class Collection
    {
        public event ItemInsertDelegate OnItemInsert;
        public event ItemRemoveDelegate OnItemRemove;
        public event ItemsClearDelegate OnItemsClear;
        public event ItemsReorderDelegate OnItemsReorder;
        public event SelectionChangeDelegate OnSelectionChange;

        /// <summary>
        /// Whether list bindings keep the views of removed items to show later items in.
        /// </summary>
        public bool CacheElements { get; protected set; }

        public abstract int ItemsCount { get; }
        public abstract int SelectedIndex { get; }
        public abstract Context GetBaseItem(int index);
        public abstract void SelectItem(int index);
        public abstract void RemoveItem(Context item);

        protected void RaiseInsert(int position, Context item)
        {
            if (OnItemInsert != null) OnItemInsert(position, item);
        }

        protected void RaiseRemove(int position)
        {
            if (OnItemRemove != null) OnItemRemove(position);
        }

        protected void RaiseClear()
        {
            if (OnItemsClear != null) OnItemsClear();
        }

        protected void RaiseReorder(int oldPosition, int newPosition)
        {
            if (OnItemsReorder != null) OnItemsReorder(oldPosition, newPosition);
        }

        protected void RaiseSelectionChange()
        {
            if (OnSelectionChange != null) OnSelectionChange();
        }
    }

    public class Collection<T> : Collection where T : Context
    {
        private readonly List<T> _items = new List<T>();
        private readonly ReadOnlyCollection<T> _readOnlyItems;
        private int _selectedIndex = -1;

        public Collection() : this(false)
        {
        }

        public Collection(bool cacheElements)
        {
            CacheElements = cacheElements;
            _readOnlyItems = _items.AsReadOnly();
        }

        public ReadOnlyCollection<T> Items
        {
            get { return _readOnlyItems; }
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public override int ItemsCount
        {
            get { return _items.Count; }
        }

        public bool HasItems
        {
            get { return _items.Count > 0; }
        }

        public override int SelectedIndex
        {
            get { return _selectedIndex; }
        }

        public T SelectedItem
        {
            get { return GetItem(_selectedIndex); }
        }

        public T GetItem(int index)
        {
            return index >= 0 && index < _items.Count ? _items[index] : null;
        }

        public override Context GetBaseItem(int index)
        {
            return GetItem(index);
        }

        public int Add(T item)
        {
            return Insert(_items.Count, item);
        }

        public int Insert(int position, T item)
        {
            _items.Insert(position, item);
            if (_selectedIndex >= position)
            {
                _selectedIndex++;
            }
            RaiseInsert(position, item);
            return position;
        }

        public void SetItem(int index, T item)
        {
            var selected = _selectedIndex == index;
            _items.RemoveAt(index);
            RaiseRemove(index);
            _items.Insert(index, item);
            RaiseInsert(index, item);
            if (selected)
            {
                RaiseSelectionChange();
            }
        }

        public void Remove(T item)
        {
            Remove(_items.IndexOf(item));
        }

        public override void RemoveItem(Context item)
        {
            Remove(item as T);
        }

        public void Remove(int index)
        {
            if (index < 0 || index >= _items.Count)
            {
                return;
            }
            _items.RemoveAt(index);
            RaiseRemove(index);
            if (index < _selectedIndex)
            {
                _selectedIndex--;
            }
            else if (index == _selectedIndex)
            {
                _selectedIndex = -1;
                RaiseSelectionChange();
            }
        }

        public void MoveItem(int oldPosition, int newPosition)
        {
            var item = _items[oldPosition];
            var selected = SelectedItem;
            _items.RemoveAt(oldPosition);
            _items.Insert(newPosition, item);
            _selectedIndex = selected == null ? -1 : _items.IndexOf(selected);
            RaiseReorder(oldPosition, newPosition);
        }

        public void Clear()
        {
            var hadSelection = _selectedIndex >= 0;
            _items.Clear();
            _selectedIndex = -1;
            RaiseClear();
            if (hadSelection)
            {
                RaiseSelectionChange();
            }
        }

        /// <summary>
        /// An index out of range clears the selection.
        /// </summary>
        public override void SelectItem(int index)
        {
            if (index < 0 || index >= _items.Count)
            {
                index = -1;
            }
            if (index == _selectedIndex)
            {
                return;
            }
            _selectedIndex = index;
            RaiseSelectionChange();
        }
    }
}
