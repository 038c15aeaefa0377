/*
 * Represents one page dot of a store paginator. It switches between the passive and active sprite
 * names, and on click it selects the store product at its own index in the owning
 * ExactlyStoreContext.
 */
using EZData;

public class StorePaginator : EZData.Context
{
    private const string NORMAL_SPRITE_TYPE = "paginator_passive";
    private const string ACTIVE_SPRITE_TYPE = "paginator_active";

    private ExactlyStoreContext _context;
    private StoreProductContext product;

    public StorePaginator(ExactlyStoreContext context, int value)
    {
        Value = value;
        _context = context;
        IconName = NORMAL_SPRITE_TYPE;
        // The product is fetched once here, so Value must already be a valid index into the
        // context's Products at construction.
        product = _context.Products.GetItem(Value);
    }

    public int Value { get; private set; }

    #region Select/DeSelect

    /// <summary>
    /// Every dot in the context's paginator is set passive first, including this one, and only then
    /// is this one set active.
    /// </summary>
    public void Select()
    {
        if (_context != null)
        {
            foreach (var paginatorItem in _context.Paginator.Items)
            {
                paginatorItem.DeSelect();
            }
        }
        IconName = ACTIVE_SPRITE_TYPE;
    }

    public void DeSelect()
    {
        IconName = NORMAL_SPRITE_TYPE;
    }

    #endregion

    #region setup iconName

    private readonly Property<string> _privateIconNameProperty = new Property<string>();

    public Property<string> IconNameProperty
    {
        get { return _privateIconNameProperty; }
    }

    public string IconName
    {
        get { return IconNameProperty.GetValue(); }
        set { IconNameProperty.SetValue(value, false); }
    }

    #endregion

    public void Click()
    {
        product.SelectProduct();
    }
}
