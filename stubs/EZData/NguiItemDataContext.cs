// Stand-in for NData's NguiItemDataContext: the data context of one item view of a list binding.
using EZData;

public class NguiItemDataContext : NguiDataContext
{
    private bool _selected;

    /// <summary>
    /// The list binding that made this item view.
    /// </summary>
    public NguiItemsSourceBinding ItemsSource { get; set; }

    public bool Selected
    {
        get { return _selected; }
    }

    public override void SetContext(Context c)
    {
        if (c != null)
        {
            c.BindedGameObject = gameObject;
        }
        base.SetContext(c);
    }

    public T GetContext<T>() where T : Context
    {
        return GetContext() as T;
    }

    public void SetSelected(bool selected)
    {
        _selected = selected;
    }
}
