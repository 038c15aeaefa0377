/*
 * Turns the local hero's hit events into an on-screen hit counter for the length of a match. The
 * constructor subscribes to the game service's start and finish events. Game start clears any
 * earlier state, finds the counter's Text and hooks the local hero's OnHitSomeone; match finish
 * unhooks it and clears the count. Each hit raises the count and restarts the frame counter, and
 * Update, which other code must call every frame, ends the series once it runs out.
 */
using UnityClient;
using UnityClient.GameMatch;
using UnityClient.Heroes.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Match.TextCallbacks.Attack
{
    /// <summary>
    /// Counts the local hero's hits in a row and shows the count; the series ends when no hit
    /// follows within HIT_SERIES_FRAMES frames.
    /// </summary>
    public class HitAmountCallback
    {
        private const int HIT_SERIES_FRAMES = 40;

        private readonly MatchManager _matchManager;
        private Hero _localHero;
        private Text _text;
        private int _hits;
        private int _framesSinceHit;

        public HitAmountCallback(INetworkManager networkManager, MatchManager matchManager)
        {
            _matchManager = matchManager;
            networkManager.Client.GameService.OnGameStarted += OnGameStarted;
            networkManager.Client.GameService.OnMatchFinished += OnMatchFinished;
        }

        public int Hits
        {
            get { return _hits; }
        }

        private void OnGameStarted()
        {
            // Unhooks any hero left from the previous game, so the handler is never attached
            // twice, and zeroes the count.
            OnMatchFinished();
            _text = CallbackTransformContainer.Instance.HitAmountCallbackParent.GetComponentInChildren<Text>();
            _localHero = _matchManager.LocalMediator.Hero;
            _localHero.AttackHandler.OnHitSomeone += LocalHero_OnHitSomeone;
        }

        private void OnMatchFinished()
        {
            if (_localHero != null)
            {
                _localHero.AttackHandler.OnHitSomeone -= LocalHero_OnHitSomeone;
                _localHero = null;
            }
            EndSeries();
        }

        private void LocalHero_OnHitSomeone(Hero target, float chargeK, int damage)
        {
            _hits++;
            _framesSinceHit = 0;
            ShowHits();
        }

        /// <summary>
        /// Runs once a frame.
        /// </summary>
        public void Update()
        {
            if (_hits == 0)
            {
                return;
            }

            _framesSinceHit++;
            // A hit zeroes the counter, so with no further hits the series ends on the 41st Update
            // after the last hit (41 > 40).
            if (_framesSinceHit > HIT_SERIES_FRAMES)
            {
                EndSeries();
            }
        }

        private void EndSeries()
        {
            _hits = 0;
            _framesSinceHit = 0;
            ShowHits();
        }

        private void ShowHits()
        {
            if (_text != null)
            {
                _text.text = _hits > 1 ? _hits + " HITS" : string.Empty;
            }
        }
    }
}
