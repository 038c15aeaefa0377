/*
 * Drives a queued popup that sells extra slots through the store and animates itself in and out.
 * The constructor registers with the shadow popup and subscribes to visibility and store purchase
 * events, and Dispose removes those same three subscriptions. Buy looks up the product and starts
 * a purchase. The store's finished or failed events then either reload potions in
 * RefillPotionPopup or show a failure dialog. ShowPopup and ClosePopup add and remove the popup
 * through PopupQueue, with removal delayed so the out animation can play.
 */
using EZData;
using UnityEngine;
using Assets.Scripts.Contexts.MenuContext.Popup;
using Ninject;
using UnityClient;
using UnityClient.Store;
using UnityClient.UI;
using UniRx;

/// <summary>
/// Popup window offering to buy extra potion slots
/// </summary>
public class FreeSlotPopup : Context, IVisible, IQueablePopup, System.IDisposable {

    private readonly Property<bool> _privateVisibleProperty = new Property<bool> ();
    public Property<bool> VisibleProperty {
        get { return _privateVisibleProperty; }
    }
    public bool Visible {
        get { return VisibleProperty.GetValue (); }
        set { VisibleProperty.SetValue (value); }
    }

    public readonly VariableContext<FreeSlotItem> FirstslotEzVariableContext = new VariableContext<FreeSlotItem> (null);
    public FreeSlotItem Firstslot {
        get { return FirstslotEzVariableContext.Value; }
        set { FirstslotEzVariableContext.Value = value; }
    }

    public readonly VariableContext<FreeSlotItem> SecondSlotEzVariableContext = new VariableContext<FreeSlotItem> (null);
    public FreeSlotItem SecondSlot {
        get { return SecondSlotEzVariableContext.Value; }
        set { SecondSlotEzVariableContext.Value = value; }
    }

    private readonly Property<Animator> _privateAnimatorProperty = new Property<Animator>();
    public Property<Animator> AnimatorProperty {
        get { return _privateAnimatorProperty; }
    }
    public Animator Animator {
        get { return AnimatorProperty.GetValue (); }
        set { AnimatorProperty.SetValue (value); }
    }

    private readonly IStore _store;

    /// <summary>
    /// Starts as Disposable.Empty so the field is never null before the first close; ClosePopup
    /// replaces it with the running frame timer.
    /// </summary>
    private System.IDisposable _closeTimerDisposable = Disposable.Empty;

    [Inject]
    public RefillPotionPopup RefillPotionPopup { get; set; }

    public FreeSlotPopup (IStore store, ShadowPopup shadowPopup) {
        _store = store;
        shadowPopup.Register (this);

        VisibleProperty.OnChange += visibleProperty_OnChange;
        _store.OnPurchaseFinished += OnPurchaseFinished;
        _store.OnPurchaseFailed += OnPurchaseFailed;
    }

    /// <summary>
    /// Only the showing edge is handled: setting Visible true raises the animator's in flag, while
    /// hiding goes through ClosePopup. Animator must be bound before Visible first turns true.
    /// </summary>
    private void visibleProperty_OnChange () {
        if (Visible) {
            Animator.SetBool ("in", true);
        }
    }

    [Inject]
    public DialogPopup DialogPopup { get; set; }

    public void Buy () {
        // Picks the first store product of type EXTRA_SLOTS. If the store lists none, the user
        // gets a localized unavailable message and no purchase starts.
        var product = _store.Products.Find (p => p.ProductType == ProductType.EXTRA_SLOTS);
        if (product == null) {
            DialogPopup.Init (null, DialogPopup.ButtonColor.BLUE);
            DialogPopup.Show (Language.Get ("PROMOTION_TEMPORARY_UNAVALIABLE", "localization"));
            return;
        }
        _store.Purchase (product, 1);
    }

    private void OnPurchaseFinished (IIapProduct product) {
        // Purchase events come from the shared store, so products of any other type are ignored
        // here.
        if (product.ProductType == ProductType.EXTRA_SLOTS) {
            RefillPotionPopup.ReloadPotions (false);
        }
    }

    private void OnPurchaseFailed (IStoreKitTransaction tr) {
        // Failures are matched on the transaction's product id containing a fixed fragment; any
        // other failed purchase is left alone.
        if (!tr.ProductID.Contains ("extr_energy_slots")) {
            return;
        }
        DialogPopup.Init (null, DialogPopup.ButtonColor.BLUE);
        DialogPopup.Show (Language.Get ("IAP_PURCHASE_HAS_FAILED", "localization"));
    }

    public void NotYet () {
        ClosePopup ();
    }

    [Inject]
    public PopupQueue PopupQueue { get; set; }

    public void ShowPopup () {
        if (PopupQueue.CurrentPopup is RefillPotionPopup) {
            // Adds popup as first item in queue, so it can be effective deeper in queue:
            PopupQueue.AddFirst (this);
        } else {
            PopupQueue.AddToQueue (this);
        }
    }

    public void ClosePopup () {
        Animator.SetBool ("in", false);
        Animator.SetBool ("out", true);

        // Waits 10 frames so the out animation can play before the popup leaves the queue and the
        // out flag resets; the callback then disposes its own subscription.
        _closeTimerDisposable = Observable.TimerFrame (10).Subscribe (_ => {
            PopupQueue.RemoveFromQueue (this);
            Animator.SetBool ("out", false);
            _closeTimerDisposable.Dispose ();
        });
    }

    public void Dispose () {
        VisibleProperty.OnChange -= visibleProperty_OnChange;
        _store.OnPurchaseFinished -= OnPurchaseFinished;
        _store.OnPurchaseFailed -= OnPurchaseFailed;
    }
}
