/*
 * Notification delegates for EZData collections, selection and property changes; positions are
 * item indices, and a reorder passes the old and new positions.
 */
namespace EZData
{
    public delegate void ItemRemoveDelegate(int position);
    public delegate void ItemInsertDelegate(int position, Context insertedItem);
    public delegate void ItemsClearDelegate();
    public delegate void ItemsReorderDelegate(int oldPosition, int newPosition);
    public delegate void NotifyPropertyChanged();
    public delegate void SelectionChangeDelegate();
    public delegate void VariableContextChangeDelegate();
}
