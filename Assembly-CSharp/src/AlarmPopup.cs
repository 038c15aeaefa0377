/*
 * Shows a title-and-description popup through the shared popup queue and runs a stored callback
 * when the player confirms. Show stores the callback and both texts in bindable properties, then
 * enqueues the popup. Ok takes it out of the queue and then invokes the callback, if there is one.
 * The constructor registers the instance with the shadow popup, and PopupQueue must be injected
 * before Show or Ok runs.
 */
using Assets.Scripts.Contexts.MenuContext.Popup;
using EZData;
using UnityClient;

/// <summary>
/// Because the error flag is true, any reference to this type fails to compile.
/// </summary>
[System.Obsolete("This class is obsolete. Use DialogPopup instead.", true)]
public class AlarmPopup : Context, IVisible, IQueablePopup
{
    public AlarmPopup(ShadowPopup shadowPopup)
    {
        shadowPopup.Register(this);
    }

    private ReturnDelegate _okResult;

    public delegate void ReturnDelegate();

    public void Show(ReturnDelegate okResult, string title, string description)
    {
        this._okResult = okResult;
        this.Title = title;
        this.Description = description;
        this.ShowPopup();
    }

    public void Ok()
    {
        // The popup leaves the queue before the callback runs; a null callback just closes it.
        this.ClosePopup();
        if (_okResult != null)
        {
            _okResult();
        }
    }

    private readonly Property<string> _privateTitleProperty = new Property<string>();

    private readonly Property<string> _privateDescriptionProperty = new Property<string>();

    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

    public Property<string> TitleProperty => _privateTitleProperty;

    public string Title
    {
        get { return TitleProperty.GetValue(); }
        set { TitleProperty.SetValue(value, false); }
    }

    public Property<string> DescriptionProperty => _privateDescriptionProperty;

    public string Description
    {
        get { return DescriptionProperty.GetValue(); }
        set { DescriptionProperty.SetValue(value, false); }
    }

    public Property<bool> VisibleProperty => _privateVisibleProperty;

    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set { VisibleProperty.SetValue(value, false); }
    }

    [Ninject.Inject]
    public PopupQueue PopupQueue { get; set; }

    public void ShowPopup()
    {
        this.PopupQueue.AddToQueue(this);
    }

    public void ClosePopup()
    {
        this.PopupQueue.RemoveFromQueue(this);
    }
}
