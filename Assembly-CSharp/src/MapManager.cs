using System.Collections.Generic;
using System.Linq;
using QuaneRel.InGame;
using UnityClient.GameMatch;
using UnityEngine;

/// <summary>
/// The maps of the server's static data and the map the next match is played on. The map the
/// player picks is kept in PlayerPrefs; tutorial maps are set only for one match.
/// </summary>
public class MapManager : IMapManager
{
    private const string SELECTED_MAP_KEY = "SelectedMap";

    private static MapManager _instance;

    private readonly List<Map> _maps = new List<Map>();
    private Map _current;

    public static MapManager Instance
    {
        get { return _instance ?? (_instance = new MapManager()); }
    }

    public List<Map> Maps
    {
        get { return _maps; }
    }

    /// <summary>
    /// Setting a map other than a tutorial one also makes it the selected map. Read before any
    /// Configure, it configures the maps first.
    /// </summary>
    public Map Current
    {
        get
        {
            if (_maps.Count == 0)
                Configure();
            return _current;
        }
        set
        {
            _current = value;
            if (value != null && value.GameMode != GameMode.Tutorial && value.GameMode != GameMode.Tutorial2 && value.GameMode != GameMode.Tutorial3)
            {
                PlayerPrefs.SetString(SELECTED_MAP_KEY, value.Name);
            }
        }
    }

    public Map Selected
    {
        get { return FindByName(PlayerPrefs.GetString(SELECTED_MAP_KEY, string.Empty)) ?? _maps.FirstOrDefault(); }
    }

    /// <summary>
    /// Reads the active maps from the static data of the connected client, then restores the
    /// player's map.
    /// </summary>
    public void Configure()
    {
        _maps.Clear();
        foreach (var map in NetworkManager.Instance.Client.StaticData.Maps.Values.Where(m => m.IsActive).OrderBy(m => m.Id))
        {
            _maps.Add(new Map(map.Name, map.SceneOnClient, map.GameType ?? GameMode.Deathmatch, map.Id));
        }
        ReloadCurrentFromPlayerPrefs();
    }

    public void ReloadCurrentFromPlayerPrefs()
    {
        _current = Selected;
    }

    public Map GetRandomMap()
    {
        return _maps.Count == 0 ? null : _maps[Random.Range(0, _maps.Count)];
    }

    public Map GetFirstTutorialMap()
    {
        return _maps.FirstOrDefault(m => m.GameMode == GameMode.Tutorial);
    }

    public Map GetSecondTutorialMap()
    {
        return _maps.FirstOrDefault(m => m.GameMode == GameMode.Tutorial2);
    }

    /// <summary>
    /// A map of that mode on the selected map's location (same name before the first '_'), else
    /// the first map of that mode, else the selected map.
    /// </summary>
    public Map FindByModeToFitSelected(GameMode gameMode)
    {
        var selected = Selected;
        var ofMode = _maps.Where(m => m.GameMode == gameMode).ToList();
        if (selected == null)
        {
            return ofMode.FirstOrDefault();
        }
        var location = selected.Name.Split('_')[0];
        return ofMode.FirstOrDefault(m => m.Name.Split('_')[0] == location) ?? ofMode.FirstOrDefault() ?? selected;
    }

    /// <summary>
    /// Returns null for an unknown map.
    /// </summary>
    public string FindLevelByMapName(string name)
    {
        var map = FindByName(name);
        return map == null ? null : map.Level;
    }

    private Map FindByName(string name)
    {
        return _maps.FirstOrDefault(m => m.Name == name);
    }
}
