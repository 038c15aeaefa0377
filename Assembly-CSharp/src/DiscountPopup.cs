/*
 * Discount offer popup whose visibility follows the discount handler. The handler's
 * OnDiscountShowed event makes it visible, and Accept or Cancel forward the player's choice to the
 * handler and then hide it. Adding to and removing from the display queue goes through the
 * injected PopupQueue.
 */
using System;
using Assets.Scripts.Contexts.MenuContext.Popup;
using EZData;
using Ninject;
using UnityClient;
using UnityClient.Marketing;

public class DiscountPopup : EZData.Context, IDisposable, IQueablePopup, IVisible
{
    private readonly IDiscountHandler _discountHandler;

    readonly Property<bool> _privateVisibleProperty = new Property<bool>();

    [Inject]
    public PopupQueue PopupQueue { get; set; }


    public DiscountPopup(IDiscountHandler discountHandler, ShadowPopup shadowPopup)
    {
        _discountHandler = discountHandler;
        _discountHandler.OnDiscountShowed += _discountHandler_OnDiscountShowed;

        // Registers with the shadow popup once, at construction.
        shadowPopup.Register(this);
    }

    public Property<bool> VisibleProperty
    {
        get { return _privateVisibleProperty; }
    }

    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set { VisibleProperty.SetValue(value); }
    }

    void _discountHandler_OnDiscountShowed()
    {
        Visible = true;
    }

    public void ShowPopup()
    {
        PopupQueue.AddToQueue(this);
    }

    public void ClosePopup()
    {
        PopupQueue.RemoveFromQueue(this);
    }

    public void Accept()
    {
        // Forwards the decision before hiding; Cancel follows the same order.
        _discountHandler.AcceptDiscount();
        Visible = false;
    }

    public void Cancel()
    {
        _discountHandler.CancelDiscount();
        Visible = false;
    }


    public void Dispose()
    {
        // Unhooks the constructor's subscription; no other cleanup is done.
        _discountHandler.OnDiscountShowed -= _discountHandler_OnDiscountShowed;
    }
}
