/*
 * Drives the king marking in team protect-the-king rounds. Configure resets the remembered king
 * and subscribes to the current game's round-state event. A round start marks the new king through
 * the hero mediators, points the king indicator at a remote king and starts the match timer; a
 * round end only raises OnRoundStateOver. Destroy stops the timer, releases the indicator and
 * unsubscribes while a current game still exists.
 */
using System;
using EZData;
using QuaneRel.Client;
using QuaneRel.Events.Game;
using Ninject;
using UI.Match.Hud.KingIndicator;
using UnityClient;
using UnityClient.GameMatch;

namespace UI.Match.Hud.Handlers
{
    public class ProtectTheKingHandler : Context
    {
        [Inject]
        public KingIndicatorContext KingIndicator
        {
            get { return ProtectedKingIndicatorContext.Value; }
            set { ProtectedKingIndicatorContext.Value = value; }
        }

        public Action OnRoundStateOver;

        public readonly VariableContext<KingIndicatorContext> ProtectedKingIndicatorContext = new VariableContext<KingIndicatorContext>(null);
        private readonly INetworkManager _networkManager;
        private readonly MatchManager _matchManager;
        private readonly MatchTimerContext _matchTimer;
        private readonly MatchOrRoundCompleteContext _matchOrRoundCompleteContext;
        /// <summary>
        /// -1 means no king is known; SetKing only clears a previous remote king when this is
        /// positive.
        /// </summary>
        private int _currentKingId = -1;

        public ProtectTheKingHandler(INetworkManager networkManager, MatchManager matchManager,
            MatchOrRoundCompleteContext matchOrRoundCompleteContext, MatchTimerContext matchTimer)
        {
            _networkManager = networkManager;
            _matchManager = matchManager;
            _matchOrRoundCompleteContext = matchOrRoundCompleteContext;
            _matchTimer = matchTimer;
        }

        public void Configure()
        {
            // Each call adds a subscription, and Destroy removes one.
            _currentKingId = -1;

            _networkManager.Client.GameService.CurrentGame.OnTeamPTKRoundStateChanged +=
                CurrentGameOnOnTeamPtkRoundStateChanged;
        }
        
        private void CurrentGameOnOnTeamPtkRoundStateChanged(QuaneRelGame sender, TeamPTKEvent args)
        {
            if (args.RoundBegins)
            {
                SetKing(args.KingId);

                SimpleLogger.Logger.Log(this, "CurrentGameOnOnTeamPtkRoundStateChanged, round begins, timer = " + args.Timer);
                
                _matchTimer.StartMatchTimerUsingNetworkManager();
            }
            else
            {
                OnRoundStateOver?.Invoke();
                SimpleLogger.Logger.Log(this, "CurrentGameOnOnTeamPtkRoundStateChanged, Team Win " + args.WinnerTeam);
            }
        }

        private void SetKing(int newKingId)
        {
            // Releasing first means the indicator stays off whenever the local hero becomes king.
            KingIndicator.Release();

            if (_currentKingId > 0 && _matchManager.RemoteMediators.ContainsKey(_currentKingId))
            {
                _matchManager.RemoteMediators[_currentKingId].SetKingInfo(false);
            }
            
            // Example: if the local hero has actor id 5 and the event names 5, only the local
            // mediator is marked and the indicator stays released. Otherwise newKingId must be a
            // key in RemoteMediators.
            if (_matchManager.LocalMediator.Hero.ActorId == newKingId)
            {
                SimpleLogger.Logger.Log(this, "You are a king");
                _matchManager.LocalMediator.SetKingInfo(true);
            }
            else
            {
                _matchManager.LocalMediator.SetKingInfo(false);

                var mediator = _matchManager.RemoteMediators[newKingId];
                mediator.SetKingInfo(true);

                SimpleLogger.Logger.Log(this, "New king " + mediator.Hero.PlayerName);
                // Only a remote king is remembered, so that the next round can clear its flag.
                _currentKingId = newKingId;

                KingIndicator.Activate(_matchManager.RemoteMediators[newKingId].Hero,
                    _matchManager.LocalMediator.Hero);
            }
        }

        public void Destroy()
        {
            _matchTimer.Clear();
            KingIndicator.Release();

            // CurrentGame may already be gone at teardown, and then there is nothing to
            // unsubscribe from.
            if (_networkManager.Client.GameService.CurrentGame != null)
            {
                _networkManager.Client.GameService.CurrentGame.OnTeamPTKRoundStateChanged -=
                    CurrentGameOnOnTeamPtkRoundStateChanged;
            }
        }
    }
}
