/*
 * Tutorial popup context, marked obsolete in favour of TutorialTip, that shows a description and
 * reports a continue action through a callback. Its Description and Visible values live in EZData
 * properties that UI bindings observe. It registers with a ShadowPopup and queues itself through
 * an injected PopupQueue. Init must run before Next is used, and ShowPopup and ClosePopup add it
 * to the queue and remove it.
 */
using Assets.Scripts.Contexts.MenuContext.Popup;
using UnityClient;
using Ninject;

[System.Obsolete("Use TutorialTip instead")]
public class TutorialPopup : EZData.Context,IQueablePopup, IVisible
{
    public delegate void ReturnDelegate();

    private ReturnDelegate _nextResult;
    
    /// <summary>
    /// UseShadowPopup starts false, and Init can change it each time the popup is shown.
    /// </summary>
    public TutorialPopup(ShadowPopup shadowPopup)
    {
        shadowPopup.Register(this);
        UseShadowPopup = false;
    }
     
    public bool UseShadowPopup { get; set; }
     
    public void Init(ReturnDelegate nextResult, string description, bool useShadowPopup = false)
    {
        _nextResult = nextResult;
        Description = description;
        UseShadowPopup = useShadowPopup;
    }

    public void Close()
    {
        Visible = false;
        AudioManager.Instance.PlayUISound(MenuSound.UI.BackClick, SoundPriority.High);
    }

    /// <summary>
    /// The callback runs before the popup hides. If Init was never called, _nextResult is null and
    /// the call throws.
    /// </summary>
    public void Next()
    {
        _nextResult();
        Visible = false;
        AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low);
    }

    public void YesClick()
    {
        Visible = false;
        AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low);
    }

    public void NoClick()
    {
        Visible = false;
        AudioManager.Instance.PlayUISound(MenuSound.UI.BackClick, SoundPriority.High);
    }

    private readonly EZData.Property<string> _privateDescriptionProperty = new EZData.Property<string>();
    public EZData.Property<string> DescriptionProperty
    {
        get { return _privateDescriptionProperty; }
    }

    public string Description
    {
        get { return DescriptionProperty.GetValue(); }
        set { DescriptionProperty.SetValue(value); }
    }

    private readonly EZData.Property<bool> _privateVisibleProperty = new EZData.Property<bool>();
    public EZData.Property<bool> VisibleProperty
    {
        get { return _privateVisibleProperty; }
    }

    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set { VisibleProperty.SetValue(value); }
    }

    /// <summary>
    /// Ninject fills this property after construction, so ShowPopup and ClosePopup can't be used
    /// from the constructor.
    /// </summary>
    [Inject]
    public PopupQueue PopupQueue { get; set; }

    public void ShowPopup()
    {
        AudioManager.Instance.PlayUISound(MenuSound.UI.Hint, SoundPriority.High);
        PopupQueue.AddToQueue(this);
    }

    public void ClosePopup()
    {
        PopupQueue.RemoveFromQueue(this);
    }
}
