/*
 * Runs the client side of starting a match. Launch stores the map and its level, then RequestMatch
 * asks the server. The game service's start-request, started and finished events are passed on as
 * this class's own events. MatchRequested holds from a start request until ConfirmMatchStart, and
 * Relaunching holds from Relaunch until the game starts. LoadLevel replaces the open scenes with
 * the map level, and StartLevel then adds the match scene on top.
 */
using System;
using UnityEngine.SceneManagement;
using static QuaneRel.Client.GameService;

namespace UnityClient.GameMatch.Launcher
{
    /// <summary>
    /// Asks the master server for a match on the map, answers the server's start request, and loads
    /// the map level and then the match scene on top of it.
    /// </summary>
    public class MatchLauncher : IMatchLauncher
    {
        private const string MATCH_SCENE = "Match";

        protected readonly INetworkManager NetworkManager;

        public event Action OnMatchStarted;
        public event Action OnMatchFinished;
        public event Action<OnGameStartRequestedArgs> OnMatchStartRequested;

        public MatchLauncher(INetworkManager networkManager)
        {
            NetworkManager = networkManager;
            // These subscriptions stay in the game service until Dispose removes them.
            NetworkManager.Client.GameService.OnGameStartRequested += GameService_OnGameStartRequested;
            NetworkManager.Client.GameService.OnGameStarted += GameService_OnGameStarted;
            NetworkManager.Client.GameService.OnMatchFinished += GameService_OnMatchFinished;
        }

        public bool MatchRequested { get; private set; }

        public Map Map { get; private set; }

        public bool Relaunching { get; private set; }

        public string TargetLevel { get; private set; }

        public void Launch(Map map)
        {
            Map = map;
            TargetLevel = map.Level;
            RequestMatch(map);
        }

        public void Relaunch()
        {
            Relaunching = true;
            // Reuses the Map stored by the last Launch, so Relaunch must follow a Launch.
            Launch(Map);
        }

        /// <summary>
        /// loadingPercent is a share of 1; the server gets it in percent.
        /// </summary>
        public void ConfirmMatchStart(float loadingPercent = 1)
        {
            MatchRequested = false;
            // For example, 0.857 becomes 85.7 and rounds to 86, and the default 1 sends 100. The
            // byte cast expects a share between 0 and 1.
            NetworkManager.Client.GameService.ConfirmGameStart((byte)Math.Round(loadingPercent * 100));
        }

        public void LoadLevel(string level)
        {
            TargetLevel = level;
            // LoadScene in single mode unloads the scenes already open. TargetLevel then names
            // this level even when it differs from the map's level.
            SceneManager.LoadScene(level);
        }

        public void StartLevel()
        {
            // Additive loading keeps the map level opened by LoadLevel. The asynchronous load
            // operation is not kept or awaited.
            SceneManager.LoadSceneAsync(MATCH_SCENE, LoadSceneMode.Additive);
        }

        public void Dispose()
        {
            NetworkManager.Client.GameService.OnGameStartRequested -= GameService_OnGameStartRequested;
            NetworkManager.Client.GameService.OnGameStarted -= GameService_OnGameStarted;
            NetworkManager.Client.GameService.OnMatchFinished -= GameService_OnMatchFinished;
        }

        /// <summary>
        /// Matchmaking for the map's game mode on this map.
        /// </summary>
        protected virtual void RequestMatch(Map map)
        {
            NetworkManager.Client.MasterService.StartGame(new[] { map.GameMode }, map.Name);
        }

        private void GameService_OnGameStartRequested(object sender, OnGameStartRequestedArgs args)
        {
            MatchRequested = true;
            if (OnMatchStartRequested != null)
            {
                OnMatchStartRequested(args);
            }
        }

        private void GameService_OnGameStarted()
        {
            Relaunching = false;
            if (OnMatchStarted != null)
            {
                OnMatchStarted();
            }
        }

        private void GameService_OnMatchFinished()
        {
            if (OnMatchFinished != null)
            {
                OnMatchFinished();
            }
        }
    }
}
