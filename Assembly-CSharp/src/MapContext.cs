using EZData;
using QuaneRel.Utils;
using UnityClient.GameMatch;
using UnityEngine;

/// <summary>
/// Card of one map in a match selector tab. Title and description come from the localization key
/// MAP_ plus the part of the map's name before the first '_'.
/// </summary>
public class MapContext : Context
{
    private const string LOCALIZATION_SHEET = "localization";

    private readonly ExactlyMatchContext _match;
    private readonly Property<Sprite> _privateIconProperty = new Property<Sprite>();
    private readonly Property<bool> _privateSelectedProperty = new Property<bool>();

    public MapContext(Map map, ExactlyMatchContext match)
    {
        Map = map;
        _match = match;
        var key = "MAP_" + map.Name.Split('_')[0].ToUpper();
        Title = Language.Get(key, LOCALIZATION_SHEET);
        Description = Language.Get(key + "_DESC", LOCALIZATION_SHEET);
        Icon = TextureLoader.LoadMapSplashByName(map.Name);
    }

    public Map Map { get; private set; }

    public string Title { get; private set; }

    public string Description { get; private set; }

    /// <summary>
    /// Potions it costs to play on the map.
    /// </summary>
    public int PotionPrice
    {
        get { return Map.Cost; }
    }

    /// <summary>
    /// Makes the map the current one and the only selected card of its tab.
    /// </summary>
    public void Select()
    {
        for (int i = 0; i < _match.Maps.Count; i++)
        {
            _match.Maps.GetItem(i).Selected = false;
        }
        Selected = true;
        MapManager.Instance.Current = Map;
    }

    public Property<Sprite> IconProperty
    {
        get { return _privateIconProperty; }
    }

    public Sprite Icon
    {
        get { return IconProperty.GetValue(); }
        set { IconProperty.SetValue(value, false); }
    }

    public Property<bool> SelectedProperty
    {
        get { return _privateSelectedProperty; }
    }

    public bool Selected
    {
        get { return SelectedProperty.GetValue(); }
        set { SelectedProperty.SetValue(value, false); }
    }
}
