/*
 * Shows a busy indicator for the length of an in-app purchase by tracking purchase events from
 * both the store and the purchaser. Visible turns true only when the store reports a purchase
 * start. Any of the other four events turns it false: success or failure from either source, or
 * the store's finish. Whichever end event arrives first hides the indicator, and later ones change
 * nothing.
 */
using System;
using EZData;
using UnityClient;
using UnityClient.Store;
using UnityClient.Store.IAP.Classes;

/// <summary>
/// Попап, который показывает вращающаяся шестеренка на основном экране во время процесса покупки через iap
/// </summary>
public class IapProcessPopup : Context, IDisposable
{
    readonly IStore _store;
    readonly IInAppPurchaser _purchaser;
    readonly EZData.Property<Boolean> _privateVisibleProperty = new EZData.Property<Boolean>();

    /// <summary>
    /// Subscribes all five handlers at construction; Dispose removes each of them.
    /// </summary>
    public IapProcessPopup(IStore store, IInAppPurchaser purchaser)
    {
        _store = store;
        _purchaser = purchaser;
        _purchaser.PurchaseSuccessfulEvent += purchaser_PurchaseSuccessfulEvent;
        _purchaser.PurchaseFailedEvent += purchaser_PurchaseFailedEvent;
        _store.OnPurchaseStarted += store_OnPurchaseStarted;
        _store.OnPurchaseFinished += store_OnPurchaseFinished;
        _store.OnPurchaseFailed += store_OnPurchaseFailed;
    }

    void store_OnPurchaseStarted()
    {
        Visible = true;
    }

    void purchaser_PurchaseSuccessfulEvent(IStoreKitTransaction tr)
    {
        Visible = false;
    }

    void purchaser_PurchaseFailedEvent(IStoreKitTransaction tr)
    {
        Visible = false;
    }

    void store_OnPurchaseFinished(IIapProduct product)
    {
        Visible = false;
    }

    void store_OnPurchaseFailed(IStoreKitTransaction tr)
    {
        Visible = false;
    }

    #region Properties

    public Property<Boolean> VisibleProperty
    {
        get { return _privateVisibleProperty; }
    }

    public Boolean Visible
    {
        get { return VisibleProperty.GetValue(); }
        set { VisibleProperty.SetValue(value); }
    }

    #endregion

    #region IDisposable implementation

    public void Dispose()
    {
        _purchaser.PurchaseSuccessfulEvent -= purchaser_PurchaseSuccessfulEvent;
        _store.OnPurchaseStarted -= store_OnPurchaseStarted;
        _purchaser.PurchaseFailedEvent -= purchaser_PurchaseFailedEvent;
        _store.OnPurchaseFinished -= store_OnPurchaseFinished;
        _store.OnPurchaseFailed -= store_OnPurchaseFailed;
    }

    #endregion
}
