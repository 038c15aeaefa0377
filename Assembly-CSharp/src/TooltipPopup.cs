/*
 * Holds bindable Visible, Text and LeftAlign values for a tooltip. OnWindowShowed hides the
 * tooltip when any window is shown. It then unsubscribes itself from the handler's OnWindowShowed
 * event, so each subscription runs at most once.
 */
using DG.Tweening;
using UniRx;
using UnityClient;
using UnityClient.UI;

public class TooltipPopup : EZData.Context, IVisible
{
    private bool showed;
    /// <summary>
    /// Kept so OnWindowShowed can unsubscribe itself from OnWindowShowed.
    /// </summary>
    private IWindowsHandler _windowsHandler;
    public TooltipPopup(IWindowsHandler windowsHandler)
    {
        _windowsHandler = windowsHandler;
    }

    public void Show(string text,bool textLeftAlign = true)
    {
       
    }

    /// <summary>
    /// The window type is ignored: any window shown hides the tooltip.
    /// </summary>
    void OnWindowShowed(WindowType windowType)
    {
        Visible = false;
        _windowsHandler.OnWindowShowed -= OnWindowShowed;
    }

    private readonly EZData.Property<bool> _privateVisibleProperty = new EZData.Property<bool>();
    private readonly EZData.Property<string> _privateTextProperty = new EZData.Property<string>();
    private readonly EZData.Property<bool> _privateLeftAlignProperty = new EZData.Property<bool>();

    public EZData.Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }
    public bool Visible { get { return VisibleProperty.GetValue(); } set { VisibleProperty.SetValue(value, false); } }

    public EZData.Property<string> TextProperty { get { return _privateTextProperty; } }
    public string Text { get { return TextProperty.GetValue(); } set { TextProperty.SetValue(value, false); } }

    public EZData.Property<bool> LeftAlignProperty { get { return _privateLeftAlignProperty; } }
    public bool LeftAlign { get { return LeftAlignProperty.GetValue(); } set { LeftAlignProperty.SetValue(value, false); } }
}
