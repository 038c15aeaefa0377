/*
 * Wraps one in-app product for the store UI. The constructor copies the title, price, currency
 * symbol and type, builds the reward and VIP-reward text through StoreContext, and picks the
 * per-type ExactlyStoreContext the product belongs to. The item mirrors that context's spline
 * position and re-assigns Selected when the context's visibility changes. It also checks its own
 * Position against a threshold to switch its selected state and colours. Buy and selection calls
 * are forwarded to the chosen context, while ShowProduct and HideProduct toggle the last child of
 * the bound GameObject; Destroy removes the handlers the constructor adds.
 */
using EZData;
using QuaneRel.Client.Purchases.Products;
using UnityClient.Heroes;
using UnityClient.Store;
using UnityEngine;

public class StoreProductContext : EZData.Context
{
    private readonly IIapProduct _product;
    /// <summary>
    /// Chosen by product type in the constructor and used by every forwarding call.
    /// </summary>
    private readonly ExactlyStoreContext _exactlyStoreContext;
    private readonly StoreContext _storeContext;
    /// <summary>
    /// The Animator and the product object are found lazily by ShowProduct or HideProduct and
    /// cached after the first success.
    /// </summary>
    private Animator _animator;
    private GameObject _productGO;

    private readonly Property<string> _privateCurrencySymbolProperty = new Property<string>();
    private readonly Property<bool> _privateSelectedProperty = new Property<bool>();
    private readonly Property<string> _privateTitleProperty = new Property<string>();
    private readonly Property<int> _privateIndexProperty = new Property<int>();
    private readonly Property<string> _privateRewardProperty = new Property<string>();
    private readonly Property<string> _privateVipRewardProperty = new Property<string>();
    private readonly Property<int> _privateTypeProperty = new Property<int>();
    private readonly Property<int> _privateCurrencyTypeProperty = new Property<int>();
    private readonly Property<float> _privatePayCristalsAmountProperty = new Property<float>();
    private readonly Property<float> _privatePayGoldAmountProperty = new Property<float>();
    private readonly Property<float> _privatePayMoneyAmountProperty = new Property<float>();
    private readonly Property<string> _privateSaleProperty = new Property<string>();
    private readonly Property<bool> _privateSaleVisibleProperty = new Property<bool>();
    private readonly Property<bool> _privateIsBestOfferProperty = new Property<bool>();
    private readonly Property<Vector3> _privateScaleProperty = new Property<Vector3>();
    private readonly Property<Vector3> _privatePositionProperty = new Property<Vector3>();
    private readonly Property<Color> _privateProductColorProperty = new Property<Color>();
    private readonly Property<Color> _privateBlueColorProperty = new Property<Color>();
    private readonly Property<Vector3> _privateSplinePositionProperty = new Property<Vector3>();

    public StoreProductContext(IIapProduct product, StoreContext storeContext)
    {
        _product = product;
        _storeContext = storeContext;
        // Index starts at -1.
        Index = -1;

        Title = product.Title;
        SimpleLogger.Logger.Log("Title = " + Title);

        InitReward();

        PayCristalsAmount = 0;
        PayGoldAmount = 0; 

        // Only REAL and CRYSTAL products get a PayMoneyAmount from the product price; the crystal
        // and gold amounts are always set to 0 here.
        if (_product.ProductType == ProductType.REAL || _product.ProductType == ProductType.CRYSTAL)
        {
            PayMoneyAmount = product.Price;
        }

        CurrencySymbol = product.CurrencySymbol;
        Type = (int)product.ProductType;
        SimpleLogger.Logger.Log("Title = " + Title + ", type = " + Type);



        // COIN maps to GoldContext with CurrencyType 1, TALENT to TalentsContext with 0, and CHEST
        // to ChestsContext with 1. CRYSTAL and VIP leave CurrencyType unset. Any other type, REAL
        // included, gets no context, and the subscriptions below dereference it, so only these
        // five types can be constructed.
        switch (_product.ProductType)
        {
            case ProductType.COIN:
                _exactlyStoreContext = _storeContext.GoldContext;
                CurrencyType = 1;
                break;
            case ProductType.CRYSTAL:
                _exactlyStoreContext = _storeContext.GemsContext;
                break;
            case ProductType.VIP:
                _exactlyStoreContext = _storeContext.VIPContext;
                break;
            case ProductType.TALENT:
                _exactlyStoreContext = _storeContext.TalentsContext;
                CurrencyType = 0;
                break;
            case ProductType.CHEST:
                _exactlyStoreContext = _storeContext.ChestsContext;
                CurrencyType = 1;
                break;
        }

        // Starts with the same gray and dark-blue colours that PositionPropertyOnChange restores
        // on deselection.
        ProductColor = Color.gray;
        BlueColor = darkBlue;

        _exactlyStoreContext.SplinePositionProperty.OnChange += exactlyStoreContext_SplinePositionProperty_OnChange;
        _exactlyStoreContext.VisibleProperty.OnChange += exactlyStoreContext_VisibleProperty_OnChange;
        PositionProperty.OnChange += PositionPropertyOnChange;
    }

    Color activeBlue = new Color(0f, 0.5f, 1f, 1f);
    Color darkBlue = new Color(0f, 0.25f, 0.5f, 1f);
    /// <summary>
    /// Threshold for the absolute Position.x in PositionPropertyOnChange; SelectProduct re-runs
    /// that check only when this value is positive.
    /// </summary>
    float step = -1f;

    public IIapProduct Product
    {
        get { return _product; }
    }

    #region InitReward

    /// <summary>
    /// Amounts go through the "### ### ###" format and Trim, so 1234567 becomes "1 234 567". A
    /// currency amount of 0 or less shows "0", and VIP points of 0 or less give an empty VipReward.
    /// Otherwise the VIP points fill the localized "VIP_IAP_POINTS" template. The log line reports
    /// the VIP points, because amount has been reused by then.
    /// </summary>
    public void InitReward()
    {
        var amount = _storeContext.GetCurrencyAmount(_product);
        Reward = (amount <= 0) ? "0" : string.Format("{0:### ### ###}", _storeContext.GetCurrencyAmount(_product)).Trim();
        amount = _storeContext.GetVipPoints(_product);
        VipReward = (amount <= 0) ? string.Empty : string.Format(Language.Get("VIP_IAP_POINTS", "localization"), string.Format("{0:### ### ###}", amount).Trim());
        SimpleLogger.Logger.Log<StoreProductContext>("InitReward, amount = " + amount); 
    }

    #endregion

    #region Splineposition

    /// <summary>
    /// Copies the owning context's spline position onto this item whenever that position changes.
    /// </summary>
    void exactlyStoreContext_SplinePositionProperty_OnChange()
    {
        SplinePosition = _exactlyStoreContext.SplinePosition;
    }

    #endregion

    #region Visible

    /// <summary>
    /// Writes the current Selected value back into SelectedProperty each time the owning context's
    /// visibility changes; the value itself stays the same.
    /// </summary>
    void exactlyStoreContext_VisibleProperty_OnChange()
    {
        Selected = Selected;
    }

    #endregion

    #region PositionChanged

    /// <summary>
    /// Acts only while the owning context is visible. A product counts as centred when its absolute
    /// x is below step. Going centred while unselected registers a UI event named "iap_" plus the
    /// product Id, then selects and forwards the selection. Leaving the centre while selected
    /// clears Selected and restores the gray and dark-blue colours.
    /// </summary>
    void PositionPropertyOnChange()
    {
        if (_exactlyStoreContext.Visible)
        {
            bool isSelected = Mathf.Abs(Position.x) < step ? true : false;


            if (isSelected)
            {
                if (!Selected)
                {
                    FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("iap_" + _product.Id);
                    // Selected is set before SelectProduct runs, so if SelectProduct calls back
                    // into this method, the Selected guard stops a second registration and a loop.
                    Selected = true;
                    SelectProduct();
                }


            }
            else
            {
                if (Selected)
                {
                    Selected = false;
                    ProductColor = Color.gray;
                    BlueColor = darkBlue;
                }
            }
        }
    }

    #endregion

    #region Buy

    /// <summary>
    /// Plays the click sound, then hands this item to the owning context's Purchase.
    /// </summary>
    public void Buy()
    {
        AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low, false);
        _exactlyStoreContext.Purchase(this);
    }

    #endregion

    #region Destroy

    /// <summary>
    /// Removes the three handlers added in the constructor; until this runs, the owning context's
    /// property events keep referencing this item.
    /// </summary>
    public void Destroy()
    {
        _exactlyStoreContext.SplinePositionProperty.OnChange -= exactlyStoreContext_SplinePositionProperty_OnChange;
        _exactlyStoreContext.VisibleProperty.OnChange -= exactlyStoreContext_VisibleProperty_OnChange;
        PositionProperty.OnChange -= PositionPropertyOnChange;
    }

    #endregion

    #region CurrencySymbol

    /// <summary>
    /// Each bound value in these regions has a read-only Property&lt;T&gt; for bindings and a
    /// wrapper that writes through SetValue(value, false).
    /// </summary>
    public Property<string> CurrencySymbolProperty
    {
        get { return _privateCurrencySymbolProperty; }
    }

    public string CurrencySymbol
    {
        get { return CurrencySymbolProperty.GetValue(); }
        set { CurrencySymbolProperty.SetValue(value, false); }
    }

    #endregion

    #region Selected

    public Property<bool> SelectedProperty
    {
        get { return _privateSelectedProperty; }
    }

    public bool Selected
    {
        get { return SelectedProperty.GetValue(); }
        set { SelectedProperty.SetValue(value, false); }
    }

    #endregion

    #region Title

    public Property<string> TitleProperty
    {
        get { return _privateTitleProperty; }
    }

    public string Title
    {
        get { return TitleProperty.GetValue(); }
        set { TitleProperty.SetValue(value, false); }
    }

    #endregion

    #region Index

    public Property<int> IndexProperty
    {
        get { return _privateIndexProperty; }
    }

    public int Index
    {
        get { return IndexProperty.GetValue(); }
        set { IndexProperty.SetValue(value, false); }
    }

    #endregion

    #region Reward

    public Property<string> RewardProperty
    {
        get { return _privateRewardProperty; }
    }

    public string Reward
    {
        get { return RewardProperty.GetValue(); }
        set { RewardProperty.SetValue(value, false); }
    }

    #endregion

    #region VipReward

    public Property<string> VipRewardProperty
    {
        get { return _privateVipRewardProperty; }
    }

    public string VipReward
    {
        get { return VipRewardProperty.GetValue(); }
        set { VipRewardProperty.SetValue(value, false); }
    }

    #endregion

    #region Type

    public Property<int> TypeProperty
    {
        get { return _privateTypeProperty; }
    }

    public int Type
    {
        get { return TypeProperty.GetValue(); }
        set { TypeProperty.SetValue(value, false); }
    }

    #endregion

    #region CurrencyType

    public Property<int> CurrencyTypeProperty
    {
        get { return _privateCurrencyTypeProperty; }
    }

    public int CurrencyType
    {
        get { return CurrencyTypeProperty.GetValue(); }
        set { CurrencyTypeProperty.SetValue(value, false); }
    }

    #endregion

    #region PayCristalsAmount

    public Property<float> PayCristalsAmountProperty
    {
        get { return _privatePayCristalsAmountProperty; }
    }

    public float PayCristalsAmount
    {
        get { return PayCristalsAmountProperty.GetValue(); }
        set { PayCristalsAmountProperty.SetValue(value, false); }
    }

    #endregion

    #region PayGoldAmount

    public Property<float> PayGoldAmountProperty
    {
        get { return _privatePayGoldAmountProperty; }
    }

    public float PayGoldAmount
    {
        get { return PayGoldAmountProperty.GetValue(); }
        set { PayGoldAmountProperty.SetValue(value, false); }
    }

    #endregion

    #region PayMoneyAmount

    public Property<float> PayMoneyAmountProperty
    {
        get { return _privatePayMoneyAmountProperty; }
    }

    public float PayMoneyAmount
    {
        get { return PayMoneyAmountProperty.GetValue(); }
        set { PayMoneyAmountProperty.SetValue(value, false); }
    }

    #endregion

    #region SaleProperty

    public Property<string> SaleProperty
    {
        get { return _privateSaleProperty; }
    }

    public string Sale
    {
        get { return SaleProperty.GetValue(); }
        set { SaleProperty.SetValue(value, false); }
    }

    /// <summary>
    /// The text is the number followed by the localized suffix, so 150 shows as "150" plus that
    /// suffix. The badge is visible only above 100, so a value of exactly 100 sets the text but
    /// keeps it hidden.
    /// </summary>
    public void SetSale(int extra)
    {
        Sale = extra + Language.Get("STORE_PERC_MORE", "localization").Trim() ;
        SaleVisible = extra > 100;
    }
    #endregion

    #region SaleVisible

    public Property<bool> SaleVisibleProperty
    {
        get { return _privateSaleVisibleProperty; }
    }

    public bool SaleVisible
    {
        get { return SaleVisibleProperty.GetValue(); }
        set { SaleVisibleProperty.SetValue(value, false); }
    }

    #endregion

    #region IsBestOffer

    public Property<bool> IsBestOfferProperty
    {
        get { return _privateIsBestOfferProperty; }
    }

    public bool IsBestOffer
    {
        get { return IsBestOfferProperty.GetValue(); }
        set { IsBestOfferProperty.SetValue(value, false); }
    }

    #endregion


    /// <summary>
    /// Same as SelectProduct, with a click sound first.
    /// </summary>
    public void SelectClick()
    {
        AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low, false);
        SelectProduct();
    }

    /// <summary>
    /// Re-runs the position check only when step is positive, then notifies the owning context if
    /// it is set.
    /// </summary>
    public void SelectProduct()
    {
        if (step > 0f)
        {
            PositionPropertyOnChange();
        }

        if (_exactlyStoreContext != null)
        {
            _exactlyStoreContext.OnSelectProduct(this);
        }
    }

    /// <summary>
    /// On the first call the product object is taken as the last child of BindedGameObject, so the
    /// bound object needs at least one child. If no object is bound yet, the lookup is retried on
    /// the next call. Once found, the object is activated and its Animator, if any, is cached and
    /// started with StartPlayback.
    /// </summary>
    public void ShowProduct()
    {
        if (_productGO == null)
        {
            _productGO = BindedGameObject;
            if (_productGO != null)
            {
                _productGO = _productGO.transform.GetChild(_productGO.transform.childCount - 1).gameObject;
            }
        }

        if (_productGO != null)
        {
            _productGO.SetActive(true);

            if (_animator == null)
            {
                _animator = _productGO.GetComponent<Animator>();
            }

            if (_animator != null)
            {
                _animator.StartPlayback();
            }
        }
    }

    /// <summary>
    /// Uses the same lazy lookup as ShowProduct, deactivates the object and clears Selected, but
    /// leaves the colours unchanged.
    /// </summary>
    public void HideProduct()
    {
        if (_productGO == null)
        {
            _productGO = BindedGameObject;
            if (_productGO != null)
            {
                _productGO = _productGO.transform.GetChild(_productGO.transform.childCount - 1).gameObject;
            }
        }

        if (_productGO != null)
        {
            _productGO.SetActive(false);
        }
        Selected = false;
    }

    /// <summary>
    /// Forwards the page number to the owning context when one is set.
    /// </summary>
    void CalculatePage(int number)
    {
        if (_exactlyStoreContext != null)
        {
            _exactlyStoreContext.CalculatePage(number);
        }
    }


    public Property<Vector3> ScaleProperty
    {
        get { return _privateScaleProperty; }
    }

    public Vector3 Scale
    {
        get { return ScaleProperty.GetValue(); }
        set { ScaleProperty.SetValue(value, false); }
    }

    #region Position

    public Property<Vector3> PositionProperty
    {
        get { return _privatePositionProperty; }
    }

    public Vector3 Position
    {
        get { return PositionProperty.GetValue(); }
        set { PositionProperty.SetValue(value, false); }
    }

    #endregion

    #region ProductColor

    public Property<Color> ProductColorProperty
    {
        get { return _privateProductColorProperty; }
    }

    public Color ProductColor
    {
        get { return ProductColorProperty.GetValue(); }
        set { ProductColorProperty.SetValue(value, false); }
    }

    #endregion

    #region BlueColor

    public Property<Color> BlueColorProperty
    {
        get { return _privateBlueColorProperty; }
    }

    public Color BlueColor
    {
        get { return BlueColorProperty.GetValue(); }
        set { BlueColorProperty.SetValue(value, false); }
    }

    #endregion

    #region SplinePosition

    public Property<Vector3> SplinePositionProperty
    {
        get { return _privateSplinePositionProperty; }
    }

    public Vector3 SplinePosition
    {
        get { return SplinePositionProperty.GetValue(); }
        set { SplinePositionProperty.SetValue(value, false); }
    }

    #endregion
}
