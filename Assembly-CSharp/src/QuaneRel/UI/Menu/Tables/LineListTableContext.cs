using EZData;

namespace QuaneRel.UI.Menu.Tables
{
    /// <summary>
    /// A table of rows shown by a list binding.
    /// </summary>
    public class LineListTableContext : EZData.Context
    {
        private readonly Collection<LineListItemContext> _items = new Collection<LineListItemContext>();

        public Collection<LineListItemContext> Items
        {
            get { return _items; }
        }

        public bool IsEmpty
        {
            get { return _items.Count == 0; }
        }

        public void AddItem(LineListItemContext item)
        {
            _items.Add(item);
        }

        /// <summary>
        /// Replaces the rows with the given ones.
        /// </summary>
        public void FillTable(LineListItemContext[] items)
        {
            _items.Clear();
            foreach (var item in items)
            {
                _items.Add(item);
            }
        }

        public void Clear()
        {
            _items.Clear();
        }
    }
}
