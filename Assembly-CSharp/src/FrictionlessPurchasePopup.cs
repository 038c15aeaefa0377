/*
 * Popup that offers a store product in place of the currency the player is missing. Show passes
 * the command, currency and amount to the FrictionlessPurchaser. It then fills the bound texts
 * from the purchaser's CurrentProduct, notes the player's VIP rank, and puts the popup at the
 * front of the PopupQueue. Becoming visible starts the animator's "in" state. Buy, NotYet, and a
 * store purchase finishing while visible all go through ClosePopup. ClosePopup resets the
 * purchaser, switches the animator to "out" and, ten frames later, removes the popup from the
 * queue. Dispose detaches the event handlers and cancels any pending close timer.
 */
using System;
using Assets.Scripts.Contexts.MenuContext.Popup;
using EZData;
using QuaneRel.InGame;
using Ninject;
using UnityClient;
using UnityClient.Common;
using UnityClient.Store;
using UnityClient.Store.Purchasers;
using UniRx;
using UnityEngine;
using Object = UnityEngine.Object;
using Logger = SimpleLogger.Logger;

public class FrictionlessPurchasePopup : Context, IVisible, IDisposable, IQueablePopup
{
    private readonly IStore _store;
    private readonly FrictionlessPurchaser _frictionlessPurchaser;
    private readonly INetworkManager _networkManager;
    /// <summary>
    /// This is the VIP rank number captured during Show.
    /// </summary>
    private int _vipRankOnShow;
    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
    private readonly Property<Animator> _privateAnimatorProperty = new Property<Animator>();
    /// <summary>
    /// The timer field starts as Disposable.Empty, so Dispose can dispose it even before any close
    /// has run.
    /// </summary>
    private IDisposable _closeTimerDisposable = Disposable.Empty;
    private readonly Property<string> _privateTitleProperty = new Property<string>();
    private readonly Property<string> _privateDescriptionProperty = new Property<string>();
    private readonly Property<string> _privateAmountProperty = new Property<string>();
    private readonly Property<string> _privateVipRewardProperty = new Property<string>();
    private readonly Property<string> _privateProductNameProperty = new Property<string>();
    private readonly Property<string> _privatePriceProperty = new Property<string>();
    private readonly Property<string> _privateCurrencySymbolProperty = new Property<string>();
    private readonly Property<int> _privateProductTypeProperty = new Property<int>();
    private readonly Property<Color> _privateProductColorProperty = new Property<Color>();

    /// <summary>
    /// The store and visibility handlers are attached here and removed in Dispose.
    /// </summary>
    public FrictionlessPurchasePopup(FrictionlessPurchaser frictionlessPurchaser, IStore store, INetworkManager networkManager, ShadowPopup shadowPopup)
    {
        _networkManager = networkManager;
        _store = store;
        _frictionlessPurchaser = frictionlessPurchaser;
        shadowPopup.Register(this);
        _store.OnPurchaseFinished += store_OnPurchaseFinished;
        VisibleProperty.OnChange += visibleProperty_OnChange;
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

    public Property<Animator> AnimatorProperty
    {
        get { return _privateAnimatorProperty; }
    }

    public Animator Animator
    {
        get { return AnimatorProperty.GetValue(); }
        set { AnimatorProperty.SetValue(value); }
    }

    /// <summary>
    /// Only showing plays an animation here; hiding is animated by ClosePopup. Animator must
    /// already be set when Visible turns true.
    /// </summary>
    private void visibleProperty_OnChange()
    {
        if (Visible)
        {
            Animator.SetBool("in", true);
        }
    }

    /// <summary>
    /// CurrentProduct is read only after Configure has received the command, currency and amount.
    /// </summary>
    public void Show(string title, string description, ICommand command, Currency currency, int amount)
    {
        _frictionlessPurchaser.Configure(command, currency, amount);
        Title = title;
        Description = description;

        if (_frictionlessPurchaser.CurrentProduct != null)
        {
            // CRYSTAL products are named "gems"; every other product type is named "gold".
            ProductName = _frictionlessPurchaser.CurrentProduct.ProductType == UnityClient.Store.ProductType.CRYSTAL ? "gems" : "gold";
            ProductType = (int)_frictionlessPurchaser.CurrentProduct.ProductType;
            Price = _frictionlessPurchaser.CurrentProduct.Price.ToString();
            CurrencySymbol = _frictionlessPurchaser.CurrentProduct.CurrencySymbol;
            // The custom format puts literal spaces between groups of three digits, and Trim drops
            // the leading spaces. 1500 becomes "1 500", 0 becomes "", and 1234567890 becomes "1234
            // 567 890".
            Amount = string.Format("{0:### ### ###}", _store.GetCurrencyAmount(_frictionlessPurchaser.CurrentProduct)).Trim();
            // CRYSTAL gets one fixed colour and every other product type another.
            ProductColor = _frictionlessPurchaser.CurrentProduct.ProductType == UnityClient.Store.ProductType.CRYSTAL ? new Color(.8f, .2f, .9f) : new Color(1, .8f, 0);

            var vipPoints = _store.GetVipPoints(_frictionlessPurchaser.CurrentProduct);
            // The VIP line appears only when the product grants a positive number of points. The
            // points are spaced the same way as Amount and inserted into the localized
            // "VIP_IAP_POINTS" template.
            VipReward = vipPoints > 0 ? string.Format(Language.Get("VIP_IAP_POINTS"), string.Format("{0:### ### ###}", vipPoints).Trim()) : string.Empty;
        }
        else
        {
            // Without a product the popup still opens, with placeholder texts and ProductType -1,
            // and an error is logged.
            ProductName = "goods";
            ProductType = -1;
            Price = "???";
            CurrencySymbol = "?";
            Amount = string.Empty;
            ProductColor = Color.white;
            VipReward = string.Empty;
            Debug.LogError("FrictionlessPurchaser.CurrentProduct == NULL");
        }

        // The rank is read from the user's database entity at the server's current UTC time.
        _vipRankOnShow = _networkManager.Client.User.DbEntity.GetVipRank(_networkManager.Client.ServerUtcNow).Nr;

        ShowPopup();
    }

    /// <summary>
    /// Buy closes the popup in the same way as NotYet before logging.
    /// </summary>
    public void Buy()
    {
        ClosePopup();
        Logger.Log();
    }

    /// <summary>
    /// A purchase that finishes while the popup is hidden is ignored here.
    /// </summary>
    private void store_OnPurchaseFinished(IIapProduct product)
    {
        if (Visible)
        {
            ClosePopup();
        }
    }

    public void NotYet()
    {
        ClosePopup();
    }

    //IQueablePopup implementation
    [Inject]
    public PopupQueue PopupQueue { get; set; }

    /// <summary>
    /// AddFirst places this popup ahead of popups already waiting in the queue.
    /// </summary>
    public void ShowPopup()
    {
        PopupQueue.AddFirst(this);
    }

    /// <summary>
    /// The purchaser is reset right away, but the popup stays in the queue, with "out" set, for ten
    /// frames before the delayed step removes it.
    /// </summary>
    public void ClosePopup()
    {
        _frictionlessPurchaser.Reset();
        Animator.SetBool("in", false);
        Animator.SetBool("out", true);
        _closeTimerDisposable = Observable.TimerFrame(10).Subscribe(_ =>
        {
            PopupQueue.RemoveFromQueue(this);
            Animator.SetBool("out", false);
            // The subscription disposes itself once the single frame timer has fired.
            _closeTimerDisposable.Dispose();
        });
    }

    public Property<string> TitleProperty
    {
        get { return _privateTitleProperty; }
    }

    public string Title
    {
        get { return TitleProperty.GetValue(); }
        set { TitleProperty.SetValue(value); }
    }

    public Property<string> DescriptionProperty
    {
        get { return _privateDescriptionProperty; }
    }

    public string Description
    {
        get { return DescriptionProperty.GetValue(); }
        set { DescriptionProperty.SetValue(value); }
    }

    public Property<string> AmountProperty
    {
        get { return _privateAmountProperty; }
    }

    public string Amount
    {
        get { return AmountProperty.GetValue(); }
        set { AmountProperty.SetValue(value); }
    }

    public Property<string> VipRewardProperty
    {
        get { return _privateVipRewardProperty; }
    }

    public string VipReward
    {
        get { return VipRewardProperty.GetValue(); }
        set { VipRewardProperty.SetValue(value); }
    }

    public Property<string> ProductNameProperty
    {
        get { return _privateProductNameProperty; }
    }

    public string ProductName
    {
        get { return ProductNameProperty.GetValue(); }
        set { ProductNameProperty.SetValue(value); }
    }

    public Property<string> PriceProperty
    {
        get { return _privatePriceProperty; }
    }

    public string Price
    {
        get { return PriceProperty.GetValue(); }
        set { PriceProperty.SetValue(value); }
    }

    public Property<string> CurrencySymbolProperty
    {
        get { return _privateCurrencySymbolProperty; }
    }

    public string CurrencySymbol
    {
        get { return CurrencySymbolProperty.GetValue(); }
        set { CurrencySymbolProperty.SetValue(value); }
    }

    public Property<int> ProductTypeProperty
    {
        get { return _privateProductTypeProperty; }
    }

    public int ProductType
    {
        get { return ProductTypeProperty.GetValue(); }
        set { ProductTypeProperty.SetValue(value); }
    }

    public Property<Color> ProductColorProperty
    {
        get { return _privateProductColorProperty; }
    }

    public Color ProductColor
    {
        get { return ProductColorProperty.GetValue(); }
        set { ProductColorProperty.SetValue(value); }
    }

    /// <summary>
    /// Disposing the timer also cancels a close that is still waiting, so its delayed queue removal
    /// never runs.
    /// </summary>
    public void Dispose()
    {
        VisibleProperty.OnChange -= visibleProperty_OnChange;
        _store.OnPurchaseFinished -= store_OnPurchaseFinished;
        _closeTimerDisposable.Dispose();
    }
}
