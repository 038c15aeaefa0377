/*
 * Keeps one flag, Visible, in an EZData Property, so code using Visible and bindings to
 * VisibleProperty share one value.
 */
using EZData;

/// <summary>
/// The private messages window.
/// </summary>
public class PrivateMessagesContext : Context
{
    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
    public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }
    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set { VisibleProperty.SetValue(value); }
    }
}
