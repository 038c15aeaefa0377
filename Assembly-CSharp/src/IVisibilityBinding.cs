/// <summary>
/// Visibility state split into object and component parts, plus a call that invalidates the parent.
/// </summary>
public interface IVisibilityBinding
{
    bool Visible { get; }
    bool ObjectVisible { get; }
    bool ComponentVisible { get; }
    void InvalidateParent();
}
