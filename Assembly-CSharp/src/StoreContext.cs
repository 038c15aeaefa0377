/*
 * Runs the currency store screen. Initialize sorts the store's coin and crystal products into the
 * gold and gems tab contexts and builds paginators for every tab. The first show loads visuals: it
 * finds a CallbackContainer above a bound product view, picks a camera by screen width and places
 * tier animations under each product. The tab methods switch which of the five ExactlyStoreContext
 * tabs is visible. Purchase allows one purchase at a time; a finished coin or crystal purchase
 * plays a sound and a fly animation polled every frame through UniRx until it ends. Product views
 * must be bound before Visible first becomes true.
 */
using EZData;
using Ninject;
using UniRx;
using UnityClient.Flush;
using UnityClient.Store;
using UnityClient.UI;
using UnityEngine;

public class StoreContext : Context, IInitializable, IFlushable, System.IDisposable
{
    private readonly IWindowsHandler _windowsHandler;
	private readonly IStore store;

	/// <summary>
	/// Container found above the first bound product view. Its objects array holds gold tier
	/// prefabs at 0 to 5 and gem tier prefabs at 6 to 11, with per-device entries at 12, 16 and 20
	/// plus the device index.
	/// </summary>
	private CallbackContainer _links;

	private GameObject _storeCameraObj;
	private Camera _storeCamera;

    /// <summary>
    /// Hooks purchase events and the visibility handler; VipVisible starts true.
    /// </summary>
    public StoreContext(IStore store, IWindowsHandler windowsHandler)
    {
		this.store = store;
        _windowsHandler = windowsHandler;
		if (store == null)
		{
			Debug.LogError("IStore NULL");
		}
		this.store.OnPurchaseFinished += store_OnPurchaseFinished;
		this.store.OnPurchaseFailed += store_OnPurchaseFailed;
		VisibleProperty.OnChange += visibleProperty_OnChange;
		VipVisible = true;
	}

	[Inject]
	public ExactlyStoreContext GemsContext { get; set; }

	[Inject]
	public ExactlyStoreContext GoldContext { get; set; }

	[Inject]
	public ExactlyStoreContext VIPContext { get; set; }

	[Inject]
	public ExactlyStoreContext TalentsContext { get; set; }

	[Inject]
	public ExactlyStoreContext ChestsContext { get; set; }

    [Inject]
    public FlushHandler FlushHandler { get; set; }

    [Inject]
    public CollectedPopup CollectedPopup { get; set; }

	/// <summary>
	/// GetDevice runs first because LoadVisuals reads _deviceIndex to pick the camera. The first
	/// show opens the gold tab, and the analytics parameter is set when the gold or gems tab is
	/// current. Once found, the store camera object is active exactly while the store is visible.
	/// </summary>
	private void visibleProperty_OnChange()
	{
        GetDevice();
		if (Visible)
		{
			LoadVisuals();
            if (_firstShow)
            {
                ShowGoldPanel();
                _firstShow = false;
            }

            if (CurrentTab == "gold")
            {
                FuseboxxManager.Instance.EventHadnler.SetCurrentParameter(UIParameter.Currency_tab_gold);
            }
            else if (CurrentTab == "gems")
            {
                FuseboxxManager.Instance.EventHadnler.SetCurrentParameter(UIParameter.Currency_tab_gems);
            }
		}

		if (_storeCameraObj != null)
		{
			_storeCameraObj.SetActive(Visible);
		}
	}

    /// <summary>
    /// Drops the store camera to depth -1 while CollectedPopup is visible and restores the depth
    /// saved in LoadVisuals when it hides.
    /// </summary>
    private void somePopupVisible_onChange()
    {
        if (_storeCamera != null)
        {
            _storeCamera.depth = CollectedPopup.Visible ? -1f : _storeCameraDepth;
        }
    }

    /// <summary>
    /// Restores the camera depth saved in LoadVisuals.
    /// </summary>
    private void vipBenefitsPopupVisible_onClosing()
    {
        if (_storeCamera != null)
        {
            _storeCamera.depth = _storeCameraDepth;
        }
    }

	//IInitializable implementation
	public void Initialize()
	{
        // Registers for flushing and popup changes before the null check, so both stay attached
        // even when the store has no product list.
        FlushHandler.AddFlushable(this);
        CollectedPopup.VisibleProperty.OnChange += somePopupVisible_onChange;
		if ( store.Products == null ) 
		{
			Debug.LogError("Products = null");
			return;
		}
		SimpleLogger.Logger.Log("Product count = "+store.Products.Count,false);
		// Only coin and crystal products pass the filter. Each becomes a StoreProductContext in
		// the gold or gems tab. It is flagged as best offer when its id matches the store's most
		// expensive pack of that type, and it receives its extra-currency amount as a sale value.
		foreach (var product in store.Products)
		{
			if (product.ProductType != ProductType.COIN && product.ProductType != ProductType.CRYSTAL)
			{
				continue;
			}
			SimpleLogger.Logger.Log(product.Id+" "+product.ProductType+" "+product.Price,false);
			var element = new StoreProductContext(product, this);
			switch (product.ProductType)
			{
				case ProductType.COIN:
					GoldContext.Products.Add(element);
					element.IsBestOffer = product.Id.Equals(store.ExpensiveCoinPack.Id);
					element.SetSale((int)store.GetExtraCurrency(product));
					break;
				case ProductType.CRYSTAL:
					GemsContext.Products.Add(element);
					element.IsBestOffer = product.Id.Equals(store.ExpensiveCrystalPack.Id);
					element.SetSale((int)store.GetExtraCurrency(product));
					break;
				case ProductType.VIP:
					VIPContext.Products.Add(element);
					break;
			}
		}

        // Paginators are built only after all products are added, since BuildPaginators counts
        // Products.
        GemsContext.BuildPaginators();
        GoldContext.BuildPaginators();
        VIPContext.BuildPaginators();
        TalentsContext.BuildPaginators();
        ChestsContext.BuildPaginators();
	}

    /// <summary>
    /// Maps screen width to a device index once, caching it in _deviceIndex, where -1 means unset.
    /// A width of 960 gives 0; 1136, 1334 or 1920 give 1; 1024 gives 2; any other width gives 3.
    /// For 1334 the camera then comes from objects[21].
    /// </summary>
    private void GetDevice()
    {
		if (_deviceIndex == -1)
		{
            if (Screen.width == 960)
            {
                _deviceIndex = 0;
            }
            else if ((Screen.width == 1136) || (Screen.width == 1334) || (Screen.width == 1920))
            {
                _deviceIndex = 1;
            }
            else if (Screen.width == 1024)
            {
                _deviceIndex = 2;
            }
            else
            {
                _deviceIndex = 3;
            }
		}
    }

	/// <summary>
	/// Does its work only once: after a container is found, later calls return at once. The
	/// container is searched above the first bound product of the first non-empty tab in a fixed
	/// order; if none is found, it returns and tries again on the next show.
	/// </summary>
	private void LoadVisuals()
	{
		if (_links != null)
			return;

		if (GoldContext.Products.Count > 0)
		{
			_links = NGUITools.FindInParents<CallbackContainer>(GoldContext.Products.GetItem(0).BindedGameObject);
		}
		else if (GemsContext.Products.Count > 0)
		{
			_links = NGUITools.FindInParents<CallbackContainer>(GemsContext.Products.GetItem(0).BindedGameObject);	
		}
		else if (GemsContext.Products.Count > 0)
		{
			_links = NGUITools.FindInParents<CallbackContainer>(VIPContext.Products.GetItem(0).BindedGameObject);	
		}

        else if (ChestsContext.Products.Count > 0)
        {
        	_links = NGUITools.FindInParents<CallbackContainer>(ChestsContext.Products.GetItem(0).BindedGameObject);
        }

        else if (TalentsContext.Products.Count > 0)
        {
        	_links = NGUITools.FindInParents<CallbackContainer>(TalentsContext.Products.GetItem(0).BindedGameObject);
        }

		if (_links == null)
			return;

		// The camera object sits at offset 20 plus the device index; its depth is saved so popups
		// can lower and restore it.
		_storeCameraObj = _links.objects[20 + _deviceIndex];

		if (_storeCameraObj != null)
		{
			_storeCamera = _storeCameraObj.GetComponent<Camera>();
		}
		if (_storeCamera != null)
		{
			_storeCameraDepth = _storeCamera.depth;
		}

		// Each gold product gets a copy of the prefab for its tier, parented under its view 100
		// units up. The copy is left in playback mode until ExactlyStoreContext.OnSelectProduct
		// stops playback on the selected one.
		foreach (var product in GoldContext.Products.Items)
		{
			var animPrefab = (GameObject)GameObject.Instantiate(_links.objects[ExtractProductTier(product.Product.Id)]);
        	animPrefab.transform.parent = product.BindedGameObject.transform;
        	animPrefab.transform.localPosition = Vector3.zero + new Vector3(0f, 100f);
        	animPrefab.transform.localScale = Vector3.one;	
        	var anim = animPrefab.GetComponent<Animator>();
        	anim.StartPlayback();			
		}
		foreach (var product in GemsContext.Products.Items)
		{
			// Gem prefabs sit six entries after the gold ones, so a gem id containing tier50 uses
			// objects[10].
			var animPrefab = (GameObject)GameObject.Instantiate(_links.objects[6 + ExtractProductTier(product.Product.Id)]);
        	animPrefab.transform.parent = product.BindedGameObject.transform;
        	animPrefab.transform.localPosition = Vector3.zero + new Vector3(0f, 100f);
        	animPrefab.transform.localScale = Vector3.one;	
        	var anim = animPrefab.GetComponent<Animator>();
        	anim.StartPlayback();			
		}
		foreach (var product in VIPContext.Products.Items)
		{
		}
	}

	/// <summary>
	/// Maps a product id to a tier index from 0 to 5 by substring. Longer markers are tested first
	/// because tier50 contains tier5, so an id with tier50 returns 4, not 1. An id with no marker
	/// falls back to 0, the same as tier3.
	/// </summary>
	private int ExtractProductTier(string productId)
	{
		if (productId.Contains("tier60"))
		{
			return 5;
		}
		else if (productId.Contains("tier50"))
		{
			return 4;
		}
		else if (productId.Contains("tier20"))
		{
			return 3;
		}
		else if (productId.Contains("tier10"))
		{
			return 2;
		}
		else if (productId.Contains("tier5"))
		{
			return 1;
		}
		else if (productId.Contains("tier3"))
		{
			return 0;
		}

		return 0;
	}

	private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
	public Property<bool> VisibleProperty
	{
		get { return _privateVisibleProperty; }
	}
	public bool Visible
	{
		get { return VisibleProperty.GetValue(); }
		set { VisibleProperty.SetValue(value); }
	}

	private readonly Property<string> _privateCurrentTabProperty = new Property<string>();
	public Property<string> CurrentTabProperty
	{
		get { return _privateCurrentTabProperty; }
	}
	public string CurrentTab
	{
		get { return CurrentTabProperty.GetValue(); }
		set { CurrentTabProperty.SetValue(value); }
	}
	
	/// <summary>
	/// Each tab method makes one tab context visible, hides the other four and records the tab name
	/// in CurrentTab, which the visibility handler reads when choosing the analytics parameter.
	/// </summary>
	public void ShowCrys()
    {
        AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low, false, false);
        FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("tab_gems");
        FuseboxxManager.Instance.EventHadnler.SetCurrentParameter(UIParameter.Currency_tab_gems);
		GemsContext.Visible = true;
		GoldContext.Visible = false;
        VIPContext.Visible = false;
        ChestsContext.Visible = false;
        TalentsContext.Visible = false;
		CurrentTab = "gems";
	}

	public void ShowGold()
	{
        AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low, false, false);
        FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("tab_gold");
        FuseboxxManager.Instance.EventHadnler.SetCurrentParameter(UIParameter.Currency_tab_gold);
        ShowGoldPanel();
	}

    /// <summary>
    /// Switches tabs without the click sound or event registration, which is why the first show
    /// calls it directly.
    /// </summary>
    public void ShowGoldPanel()
    {
    	GemsContext.Visible = false;
        GoldContext.Visible = true;
        VIPContext.Visible = false;
        ChestsContext.Visible = false;
        TalentsContext.Visible = false;
        CurrentTab = "gold";
    }

    public void ShowTalents()
    {
        GemsContext.Visible = false;
        GoldContext.Visible = false;
        VIPContext.Visible = false;
        ChestsContext.Visible = false;
        TalentsContext.Visible = true;
        CurrentTab = "talent";
    }

    public void ShowChests()
    {
        GemsContext.Visible = false;
        GoldContext.Visible = false;
        VIPContext.Visible = false;
        ChestsContext.Visible = true;
        TalentsContext.Visible = false;
        CurrentTab = "chest";
    }

    public void ShowVIP()
	{
        GemsContext.Visible = false;
        GoldContext.Visible = false;
        VIPContext.Visible = true;
        ChestsContext.Visible = false;
        TalentsContext.Visible = false;
        CurrentTab = "vip";
	}

	private readonly Property<bool> _privateVipVisibleProperty = new Property<bool>();
	public Property<bool> VipVisibleProperty
	{
		get { return _privateVipVisibleProperty; }
	}
	public bool VipVisible
	{
		get { return VipVisibleProperty.GetValue(); }
		set { VipVisibleProperty.SetValue(value); }
	}

	/// <summary>
	/// Cleared after the first show, so the gold tab is forced open only once.
	/// </summary>
	private bool _firstShow = true;

    private int _deviceIndex = -1;
	/// <summary>
	/// Stays -1 until LoadVisuals reads the camera depth.
	/// </summary>
	private float _storeCameraDepth = -1f;

	public int GetCurrencyAmount(UnityClient.Store.IIapProduct product)
	{
		return store.GetCurrencyAmount(product);
	}

	public int GetVipPoints(UnityClient.Store.IIapProduct product)
	{
		return store.GetVipPoints(product);
	}

	/// <summary>
	/// Asks products in the gems, gold and VIP tabs to recompute their rewards; the chest and
	/// talent tabs are not touched.
	/// </summary>
	public void ReloadCurrencyAmounts()
	{
	    foreach(var productContext in GemsContext.Products.Items)
	    {
	    	productContext.InitReward();
	    }

	    foreach(var productContext in GoldContext.Products.Items)
	    {
	    	productContext.InitReward();
	    }

	    foreach(var productContext in VIPContext.Products.Items)
	    {
	    	productContext.InitReward();
	    }
	}

	/// <summary>
	/// Type of the purchase in progress; while it is set, Purchase ignores further requests. It is
	/// cleared on failure, and on finish before the fly animation starts.
	/// </summary>
	private ProductType? _productInPurchase = null;

	public void Purchase(IIapProduct product)
	{
		if (_productInPurchase.HasValue)
		{
			return;
		}
		// Records the type before calling the store, so the finish handler can choose effects by
		// it.
		_productInPurchase = product.ProductType;		
		store.Purchase(product, 1);
	}

    private void store_OnPurchaseFailed(IStoreKitTransaction tr)
    {
        _productInPurchase = null;
    }

	/// <summary>
	/// Ignores null and NAME products. Effects are chosen by the pending purchase type, not by the
	/// finished product. A coin purchase picks the coin sound and objects[12 + device index], and a
	/// crystal purchase picks the gem sound and objects[16 + device index]. Any other pending type,
	/// or none, just clears the state. The chosen object's animator is activated and Update is
	/// subscribed to every frame.
	/// </summary>
	private void store_OnPurchaseFinished(IIapProduct product)
	{
		if (product == null || product.ProductType == ProductType.NAME)
			return;

		GameObject particlesColliderObject = null;

		if (_productInPurchase.HasValue)
		{
			switch (_productInPurchase.Value)
			{
				case ProductType.COIN:
					AudioManager.Instance.PlayUISound(MenuSound.UI.BuyCoins, SoundPriority.High, false, false);
					particlesColliderObject = _links.objects[12 + _deviceIndex];
					break;
				case ProductType.CRYSTAL:
					AudioManager.Instance.PlayUISound(MenuSound.UI.BuyGems, SoundPriority.High, false, false);
					particlesColliderObject = _links.objects[16 + _deviceIndex];
					break;
				default:
					_productInPurchase = null;
					return;
			}
		}
		else
		{
			_productInPurchase = null;
			return;
		}
		_productInPurchase = null;

		if (particlesColliderObject != null)
		{
			_flyAnimator = particlesColliderObject.GetComponent<Animator>();
		}

		if (_flyAnimator == null)
			return;

        _flyAnimator.gameObject.SetActive(true);

		_updateDisposable = Observable.EveryUpdate().Subscribe(_ => Update());
	}

	Animator _flyAnimator;

	private System.IDisposable _updateDisposable = Disposable.Empty;

	AnimatorStateInfo _stateInfo;

    /// <summary>
    /// Empties the gems, gold and VIP product lists when the flush handler runs; chests and talents
    /// keep theirs.
    /// </summary>
    public void Flush()
    {
        GemsContext.Products.Clear();
        GoldContext.Products.Clear();
        VIPContext.Products.Clear();
    }

	/// <summary>
	/// Polled every frame after a purchase. Once layer 0 passes normalized time 1, the end of the
	/// fly animation's first full pass, the object is hidden, the animator is dropped and the
	/// per-frame subscription is disposed, which stops these calls.
	/// </summary>
	private void Update()
	{
		_stateInfo = _flyAnimator.GetCurrentAnimatorStateInfo(0);
		if (_stateInfo.normalizedTime > 1f)
		{
			_flyAnimator.gameObject.SetActive(false);
			_flyAnimator = null;
            if (_productInPurchase.HasValue)
            {
                switch (_productInPurchase.Value)
                {
                    case ProductType.COIN:
                        break;
                    case ProductType.CRYSTAL:
                        break;
                    case ProductType.VIP:
                        break;
                }
            }
            _productInPurchase = null;

			_updateDisposable.Dispose();
		}
	}

	public void Back()
	{
        _windowsHandler.ShowWindowByName(WindowType.Main, true);
	}

    public void VipBenefits()
    {
        FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("vip_benefits");
    }
	
	/// <summary>
	/// Detaches the handlers attached in the constructor and Initialize, then destroys all five tab
	/// contexts.
	/// </summary>
	public void Dispose()
	{
		VisibleProperty.OnChange -= visibleProperty_OnChange;
        CollectedPopup.VisibleProperty.OnChange -= somePopupVisible_onChange;
		if (store != null)
		{
		    store.OnPurchaseFinished -= store_OnPurchaseFinished;
		    store.OnPurchaseFailed -= store_OnPurchaseFailed;
		}

        GemsContext.Destroy();
        GoldContext.Destroy();
        VIPContext.Destroy();
        ChestsContext.Destroy();
        TalentsContext.Destroy();
    }
}
