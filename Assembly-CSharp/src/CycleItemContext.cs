/*
 * Holds the state of one recycled view slot: its ICycleItemData and a bindable IsFree flag.
 * SetData and Free always change both together, and a new slot starts free. OnItemMove and
 * OnCentered are empty hooks for subclasses.
 */
using EZData;

public abstract class CycleItemContext : Context
{
    private readonly Property<bool> _privateIsFreeProperty = new Property<bool>();

    protected CycleItemContext()
    {
        // Free is virtual, so a subclass override runs here before the subclass constructor body
        // does.
        Free();
    }

    public Property<bool> IsFreeProperty
    {
        get { return _privateIsFreeProperty; }
    }

    public bool IsFree
    {
        get { return IsFreeProperty.GetValue(); }
        set { IsFreeProperty.SetValue(value); }
    }

    public ICycleItemData Data { get; private set; }

    public virtual void SetData(ICycleItemData data)
    {
        Data = data;
        IsFree = false;
    }

    public virtual void Free()
    {
        Data = null;
        IsFree = true;
    }

    public virtual void OnItemMove(int from, int to)
    {
    }

    public virtual void OnCentered()
    {
    }
}
