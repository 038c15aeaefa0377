/*
 * Shows a queued popup whose movement is handled by a PopupJumper injected under the name Right,
 * and whose two buttons both just log and close it. Initialize hands the jumper this popup's
 * position and visibility properties, so it must run before the popup is shown for the jumper to
 * act on them.
 */
using EZData;
using Ninject;
using Ninject.Activation;
using UnityClient;
using UnityEngine;
using Assets.Scripts.Contexts.MenuContext.Popup;

public class FreezePowerPopup : EZData.Context, IInitializable, System.IDisposable, IVisible, IQueablePopup {
    private readonly PopupJumper _popupJumper;

    readonly Property<bool> _visibleProperty = new Property<bool>();
    public Property<bool> VisibleProperty {
        get { return _visibleProperty; }
    }
    public bool Visible {
        get { return _visibleProperty.GetValue(); }
        // Showing writes true and then calls DoMove. Hiding only calls DoHide and never writes
        // false to the property here.
        set {
            if(value)
            {
                _visibleProperty.SetValue(value);
                _popupJumper.DoMove();
            }
            else
            {
                _popupJumper.DoHide();
            }
        }
    }

    readonly Property<Vector3> _positionProperty = new Property<Vector3>();
    public Property<Vector3> PositionProperty {
        get { return _positionProperty; }
    }
    public Vector3 Position
    {
        get { return _positionProperty.GetValue(); }
        set { _positionProperty.SetValue(value); }
    }

    public FreezePowerPopup (
        [Named("Right")] PopupJumper popupJumper
    ) {
        _popupJumper = popupJumper;
        _popupJumper.ShadowPopup.Register(this);
    }

    public void Initialize()
    {
        _popupJumper.PositionProperty = _positionProperty;
        _popupJumper.VisibleProperty = _visibleProperty;
    }

    /// <summary>
    /// Freeze and Wait differ only in the logged text; both remove the popup from the queue.
    /// </summary>
    public void Freeze() {
        SimpleLogger.Logger.Log ("Freeze");
        ClosePopup();
    }

    public void Wait () {
        SimpleLogger.Logger.Log ("Wait");
        ClosePopup();
    }

    #region IQueablePopup implementation

    [Inject]
    public PopupQueue PopupQueue { get; set; }

    public void ShowPopup () {
        PopupQueue.AddToQueue (this);
    }

    public void ClosePopup () {
        PopupQueue.RemoveFromQueue (this);
    }

    #endregion

    public void Dispose()
    {
    }
}
