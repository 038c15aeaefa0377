/*
 * Listens to the network client for two events. When a game start is requested for a tutorial
 * game, it stores the selected character's current and maximum stock in ScoreContext and zeroes
 * the coin, crystal and XP baselines. When match results arrive while phase 1 is completed and
 * phase 2 is not, it marks phase 2 completed and registers tutorial step 7. Initialize subscribes
 * both handlers and Dispose removes them.
 */
using System;
using Ninject;
using UI.Menu.Score;
using QuaneRel;
using QuaneRel.Client;
using QuaneRel.Db.Model.Entities;
using QuaneRel.InGame;
using UnityClient;

namespace Tutorial.Match
{
    public class MatchTutorialManager : IInitializable, IDisposable
    {
        public static bool IsTutorial;

        private readonly INetworkManager _networkManager;
        private readonly IKernel _kernel;

        public MatchTutorialManager(
            INetworkManager networkManager,
            IKernel kernel)
        {
            _networkManager = networkManager;
            _kernel = kernel;
        }

        [Inject]
        public TutorialDataHandler TutorialDataHandler { get; set; }

        public void Initialize()
        {
            _networkManager.Client.GameService.OnGameStartRequested += OnGameStartRequested;
            _networkManager.Client.MasterService.OnMatchResultsReceived += client_OnMatchResultsReceived;

            SimpleLogger.Logger.Log();
        }

        private void OnGameStartRequested(object sender, GameService.OnGameStartRequestedArgs args)
        {
            if (_networkManager.Client.GameService.CurrentGame.GameType == GameMode.Tutorial)
                InitScoreContext();
        }

        private void client_OnMatchResultsReceived(MatchResults matchResults)
        {
            // The phase check makes this a one-shot transition: once phase 2 is Completed, later
            // results change nothing.
            if (TutorialDataHandler.IsPhase1Completed == PhaseResult.Completed && TutorialDataHandler.IsPhase2Completed == PhaseResult.NotCompleted)
            {
                TutorialDataHandler.IsPhase2Completed = PhaseResult.Completed;
                TutorialDataHandler.Instance.FuseRegisterTutorialStep(7);
            }
        }

        private void InitScoreContext()
        {
            // Balance is looked up by the selected character's class, and both stock queries use
            // the server's UTC clock rather than the device clock.
            Character character = _networkManager.Client.User.DbEntity.SelectedCharacter;

            ScoreContext.CharacterStockBeforeMatch =
                _networkManager.Client.Balance.Player.Class(character.PublicInfo.ClassId)
                .GetCharacterCurrentStock((QuaneRel.Db.Model.Entities.User)_networkManager.Client.User, character,
                    _networkManager.Client.ServerUtcNow, false);

            ScoreContext.MaxCapBeforeMatch =
                _networkManager.Client.Balance.Player.Class(character.PublicInfo.ClassId)
                .GetCharacterMaxStock((QuaneRel.Db.Model.Entities.User)_networkManager.Client.User, character,
                    _networkManager.Client.ServerUtcNow, false);

            // For the tutorial these baselines are set to zero instead of being read from the
            // account.
            ScoreContext.CoinsBeforeMatch = 0;
            ScoreContext.CrystalsBeforeMatch = 0;
            ScoreContext.UserXpBeforeMatch = 0;
            ScoreContext.CharacterXpBeforeMatch = 0;
        }

        public void Dispose()
        {
            _networkManager.Client.GameService.OnGameStartRequested -= OnGameStartRequested;
            _networkManager.Client.MasterService.OnMatchResultsReceived -= client_OnMatchResultsReceived;
        }
    }
}
