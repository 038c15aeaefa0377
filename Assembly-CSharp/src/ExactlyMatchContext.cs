using EZData;
using QuaneRel.InGame;

/// <summary>
/// One game mode tab of the match selector: its maps and one paginator per map.
/// </summary>
public class ExactlyMatchContext : Context
{
    private readonly Collection<MapContext> _privateMaps = new Collection<MapContext>();
    private readonly Collection<MapPaginator> _privatePaginator = new Collection<MapPaginator>();
    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

    public GameMode GameMode { get; set; }

    public Collection<MapContext> Maps
    {
        get { return _privateMaps; }
    }

    public Collection<MapPaginator> Paginator
    {
        get { return _privatePaginator; }
    }

    /// <summary>
    /// Rebuilds the paginators for the current maps and selects the first one.
    /// </summary>
    public void BuildPaginators()
    {
        Paginator.Clear();
        for (int i = 0; i < Maps.Count; i++)
        {
            Paginator.Add(new MapPaginator(this, i));
        }

        if (Paginator.Count > 0)
        {
            Paginator.GetItem(0).Select();
        }
    }

    public void Destroy()
    {
        Visible = false;
        Paginator.Clear();
        Maps.Clear();
    }

    public Property<bool> VisibleProperty
    {
        get { return _privateVisibleProperty; }
    }

    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set { VisibleProperty.SetValue(value, false); }
    }
}
