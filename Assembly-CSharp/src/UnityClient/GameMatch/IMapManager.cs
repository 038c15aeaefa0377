/*
 * Keeps the list of maps along with the current and selected map. It picks random or tutorial maps
 * and reloads the current map from player prefs. It finds a map for a game mode that fits the
 * selection, and finds a level from a map name.
 */
using QuaneRel.InGame;
using System.Collections.Generic;

namespace UnityClient.GameMatch
{
    public interface IMapManager: IConfigurable
    {
        Map Current { get; set; }
        Map Selected { get; }
        Map GetRandomMap();
        Map GetFirstTutorialMap();
        Map GetSecondTutorialMap();
        List<Map> Maps { get; }
        void ReloadCurrentFromPlayerPrefs();
        Map FindByModeToFitSelected(GameMode gameMode);
        string FindLevelByMapName(string name);
    }
}
