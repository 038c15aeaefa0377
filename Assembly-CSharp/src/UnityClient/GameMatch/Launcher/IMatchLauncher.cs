/*
 * Starts matches on a map. It launches, loads and starts levels, and can relaunch.
 * ConfirmMatchStart confirms a requested start with a loading percent that defaults to 1. Events
 * fire when a start is requested, when the match starts and when it finishes.
 */
using System;
using static QuaneRel.Client.GameService;

namespace UnityClient.GameMatch.Launcher
{
    public interface IMatchLauncher : IDisposable
    {
        event Action OnMatchStarted;
        event Action OnMatchFinished;
        event Action<OnGameStartRequestedArgs> OnMatchStartRequested;
        bool MatchRequested { get; }

        void ConfirmMatchStart(float loadingPercent = 1);
        Map Map { get; }
        bool Relaunching { get; }
        string TargetLevel { get; }
        void Launch(Map map);
        void LoadLevel(string level);
        void StartLevel();
        void Relaunch();
    }
}
