/*
 * Asks for confirmation of an amulet switch. Activate calls the amulet store's Purchase and
 * closes, Cancel just closes, and showing or closing only adds the popup to or removes it from the
 * PopupQueue. Registering with ShadowPopup lets the backdrop follow Visible.
 */
using EZData;
using Ninject;
using UnityClient;
using UnityEngine;
using UnityClient.Store;
using Assets.Scripts.Contexts.MenuContext.Popup;

public class SwitchAmuletPopup : Context, IVisible,IQueablePopup
{
    public SwitchAmuletPopup(IAmuletStore amuletStore,ShadowPopup shadowPopup)
    {
        _amuletStore = amuletStore;
        shadowPopup.Register(this);
    }

    private readonly IAmuletStore _amuletStore;

    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
    public Property<bool> VisibleProperty => _privateVisibleProperty;
    public bool Visible
    {
        get => VisibleProperty.GetValue();
        set => VisibleProperty.SetValue(value);
    }
    
    public void Activate()
    {
        // The purchase is requested before closing, and the popup does not wait for its outcome.
        _amuletStore.Purchase();
        ClosePopup();
    }

    public void Cancel()
    {
        ClosePopup();
    }

    [Inject]
    public PopupQueue PopupQueue { get; set; }
    public void ShowPopup()
    {
        PopupQueue.AddToQueue(this);
    }
    public void ClosePopup()
    {
        PopupQueue.RemoveFromQueue(this);
    }
}
