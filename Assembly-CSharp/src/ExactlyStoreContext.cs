/*
 * Drives one paged tab of the store. It holds a collection of product contexts, splits them into
 * pages of three with one StorePaginator per page, and tracks which product is selected. It shows
 * a purchase panel whose name, price, currency and reward properties are copied from the selected
 * product. Selecting goes through OnSelectProduct, which sets ProductId before ShowPurchase reads
 * it, and buying goes through the injected StoreContext. Toggling Visible shows or hides every
 * product and closes the panel. Products must be added before BuildPaginators is called, and
 * Destroy detaches the collection and visibility handlers.
 */
using System;
using EZData;
using Ninject;
using UnityClient.Flush;
using UnityClient.Store;
using UnityClient.UI;
using UnityEngine;
using UnityEngine.UI;

public class ExactlyStoreContext : Context
{
    private int _pageCount;
    private Animator _curAnimator;
    private readonly int _canCollectHash;

    /// <summary>
    /// Subscribes to store, insert and visibility events here, so Destroy must be called to detach
    /// the last two; the purchase panel starts hidden.
    /// </summary>
    public ExactlyStoreContext(IStore store)
    {
        _canCollectHash = Animator.StringToHash("CanCollect");
        store.OnPurchaseFinished += store_OnPurchaseFinished;
        Products.OnItemInsert += products_OnItemInsert;
        VisibleProperty.OnChange += visibleProperty_OnChange;
        PurchaseVisible = false;
    }

    [Inject]
    public StoreContext StoreContext { get; set; }

    public MyHorizontalLayoutGroup Grid { get; private set; }

	private readonly Collection<StoreProductContext> _privateProducts = new Collection<StoreProductContext>();
	public Collection<StoreProductContext> Products
	{
		get { return _privateProducts; }
	}

    /// <summary>
    /// Stamps each inserted product with its insert position, so every product carries its index in
    /// the collection.
    /// </summary>
    private void products_OnItemInsert(int pos, Context ctx)
    {
        (ctx as StoreProductContext).Index = pos;
    }

    /// <summary>
    /// Runs whenever Visible changes: each product is shown or hidden to match, and any open
    /// purchase panel is closed either way.
    /// </summary>
    private void visibleProperty_OnChange()
    {
        foreach (var product in Products.Items)
        {
            if (Visible)
            {
                product.ShowProduct();
            }
            else
            {
                product.HideProduct();
            }
        }
        ClosePurchase();
    }

	/// <summary>
	/// Adds one paginator per page of three products without clearing Paginator, then selects the
	/// first one. Full pages start at shifts 0, 3, 6 and so on, while the last page is given the
	/// index of the last product. With 7 products the page count is 2 + 1 = 3 and the shifts are 0,
	/// 3 and 6.
	/// </summary>
	public void BuildPaginators()
	{
		int countOfViewsInStore = Products.Count;
		_pageCount = countOfViewsInStore/3 + ((countOfViewsInStore%3 > 0) ? 1 : 0);

		for (int i = 0, shift = 0; i < _pageCount - 1; i++)
		{
			Paginator.Add(new StorePaginator(this, shift));
			shift += 3;
		}
		Paginator.Add(new StorePaginator(this, countOfViewsInStore-1));
        Paginator.GetItem(0).Select();
	}

	/// <summary>
	/// Selects the paginator for the page holding a product index, and changes nothing when there
	/// is a single page. The index is shifted by one and divided by three, and a result equal to
	/// the page count is pulled back to the last page. With 6 products (2 pages), index 5 gives 6 /
	/// 3 = 2, which becomes page 1.
	/// </summary>
	public void CalculatePage(int productId)
	{        
        if (_pageCount == 1)
        {
            return;
        }

        productId += 1;
        var page = productId/3;
        if (page == _pageCount)
        {
            page--;
        }
        Paginator.GetItem(page).Select();
	}

    public void Purchase(StoreProductContext prod)
    {
        StoreContext.Purchase(prod.Product);
    }

    /// <summary>
    /// Buys the product matching ProductId, or the first product if none matches, then hides the
    /// purchase panel.
    /// </summary>
    public void PurchaseSelected()
    {
        StoreContext.Purchase(GetProduct(ProductId).Product);
        PurchaseVisible = false;
    }

    private void store_OnPurchaseFinished(UnityClient.Store.IIapProduct product)
    {

    }

    /// <summary>
    /// Puts the previously selected animator back into playback mode at normalized time 0. It then
    /// takes the selected product's last child animator, such as the prefab
    /// StoreContext.LoadVisuals parents under gold and gem products, and stops its playback so it
    /// runs live. A null selection sets ProductId to "0" and forgets the animator.
    /// </summary>
    public void OnSelectProduct(StoreProductContext productContext)
    {
        if (_curAnimator != null)
        {
            _curAnimator.StartPlayback();
            _curAnimator.ForceStateNormalizedTime(0f);
        }
        if (productContext != null)
        {
            ProductId = productContext.Product.Id;
            _curAnimator = productContext.BindedGameObject.transform.GetChild(productContext.BindedGameObject.transform.childCount - 1).GetComponent<Animator>();
            if (_curAnimator != null)
            {
                _curAnimator.StopPlayback();
            }

            ShowPurchase(productContext);
        }
        else
        {
            ProductId = "0";
            _curAnimator = null;
        }
    }

    public void RemoveCurrent()
    {
    }

    public string ProductId { get; private set; }

    /// <summary>
    /// Finds a product by its Product.Id with a linear scan; when no id matches, the first product
    /// is returned as a fallback.
    /// </summary>
    private StoreProductContext GetProduct(string id)
    {
        if (Products.Count > 0)
        {
            StoreProductContext product;
            for (int i = 0, length = Products.Count; i < length; i++)
            {
                product = Products.GetItem(i);

                if (product.Product.Id.Equals(id))
                {
                    return product;
                }
            }   
        }

        return Products.GetItem(0);
    }

    /// <summary>
    /// Fills the panel fields from the product found through ProductId, not from the argument,
    /// which only feeds the log line. ProductId must therefore already point at the product;
    /// OnSelectProduct sets it first.
    /// </summary>
    public void ShowPurchase(StoreProductContext productContext)
    {
        GetProductName();
        GetPurchasePayMoneyAmount();
        GetPurchaseCurrencySymbol();
        GetPurchaseAmount();

        UnityEngine.Debug.Log("ExactlyStoreContext ShowPurchase: Product: " + productContext.Product.Title);    
        PurchaseVisible = true;
    }

    public void GetProductName()
    {
        PurchaseName = GetProduct(ProductId).Product.Title;
    }

    public void GetPurchasePayMoneyAmount()
    {
        PurchasePayMoneyAmount = GetProduct(ProductId).Product.Price;
    }

    public void GetPurchaseCurrencySymbol()
    {
        PurchaseCurrencySymbol = GetProduct(ProductId).Product.CurrencySymbol;
    }

    public void GetPurchaseAmount()
    {
        PurchaseAmount = GetProduct(ProductId).Reward;
    }

    public void ClosePurchase()
    {
        PurchaseVisible = false;
    }

    /// <summary>
    /// Destroys every product context and detaches the insert and visibility handlers attached in
    /// the constructor.
    /// </summary>
    public void Destroy()
    {
        foreach (var product in Products.Items)
        {
            product.Destroy();
        }
        Products.OnItemInsert -= products_OnItemInsert;
        VisibleProperty.OnChange -= visibleProperty_OnChange;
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

	private readonly Collection<StorePaginator> _privatePaginator = new Collection<StorePaginator>();
	public Collection<StorePaginator> Paginator
	{
		get { return _privatePaginator; }
	}

	private readonly Property<UnityEngine.Vector3> _privateSplinePositionProperty = new Property<UnityEngine.Vector3>();
	public Property<UnityEngine.Vector3> SplinePositionProperty
	{
		get { return _privateSplinePositionProperty; }
	}
	
	public UnityEngine.Vector3 SplinePosition
	{
		get { return SplinePositionProperty.GetValue(); }
		set { SplinePositionProperty.SetValue(value); }
	}

	private readonly Property<bool> _privatePurchaseVisibleProperty = new Property<bool>();
	public Property<bool> PurchaseVisibleProperty
	{
		get { return _privatePurchaseVisibleProperty; }
	}
	
	public bool PurchaseVisible
	{
		get { return PurchaseVisibleProperty.GetValue(); }
		set { PurchaseVisibleProperty.SetValue(value); }
	}

	private readonly Property<string> _privatePurchaseNameProperty = new Property<string>();
	public Property<string> PurchaseNameProperty
	{
		get { return _privatePurchaseNameProperty; }
	}
	
	public string PurchaseName
	{
		get { return PurchaseNameProperty.GetValue(); }
		set { PurchaseNameProperty.SetValue(value); }
	}

	private readonly Property<float> _privatePurchasePayMoneyAmountProperty = new Property<float>();
	public Property<float> PurchasePayMoneyAmountProperty
	{
		get { return _privatePurchasePayMoneyAmountProperty; }
	}
	
	public float PurchasePayMoneyAmount
	{
		get { return PurchasePayMoneyAmountProperty.GetValue(); }
		set { PurchasePayMoneyAmountProperty.SetValue(value); }
	}

	private readonly Property<string> _privatePurchaseCurrencySymbolProperty = new Property<string>();
	public Property<string> PurchaseCurrencySymbolProperty
	{
		get { return _privatePurchaseCurrencySymbolProperty; }
	}
	
	public string PurchaseCurrencySymbol
	{
		get { return PurchaseCurrencySymbolProperty.GetValue(); }
		set { PurchaseCurrencySymbolProperty.SetValue(value); }
	}

	private readonly Property<string> _privatePurchaseAmountProperty = new Property<string>();
	public Property<string> PurchaseAmountProperty
	{
		get { return _privatePurchaseAmountProperty; }
	}
	
	public string PurchaseAmount
	{
		get { return PurchaseAmountProperty.GetValue(); }
		set { PurchaseAmountProperty.SetValue(value); }
	}
}
