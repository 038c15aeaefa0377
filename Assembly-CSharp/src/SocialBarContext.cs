using EZData;

/// <summary>
/// The social window (WindowType.Social): the chat shows while the window is open, so the chat
/// knows when it is being read.
/// </summary>
public class SocialBarContext : Context
{
    private readonly ChatContext _chat;

    public SocialBarContext(ChatContext chat)
    {
        _chat = chat;
        VisibleProperty.OnChange += () => _chat.Visible = Visible;
    }

    public ChatContext Chat
    {
        get { return _chat; }
    }

    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
    public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }
    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set { VisibleProperty.SetValue(value); }
    }
}
