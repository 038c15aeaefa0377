using UniRx;
using UnityClient;
using UnityClient.GameMatch;

namespace Match.TextCallbacks.Attack
{
    /// <summary>
    /// Plays the miss notice whenever the local hero misses its target, from game start to match
    /// end.
    /// </summary>
    public class MissTargetCallback
    {
        private readonly MatchManager _matchManager;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public MissTargetCallback(INetworkManager networkManager, MatchManager matchManager)
        {
            _matchManager = matchManager;
            networkManager.Client.GameService.OnGameStarted += OnGameStarted;
            networkManager.Client.GameService.OnMatchFinished += _disposables.Clear;
        }

        private void OnGameStarted()
        {
            _disposables.Clear();
            _matchManager.LocalMediator.Hero.AttackHandler.MissTarget
                .Subscribe(_ => CallbackTransformContainer.Instance.MissTarget.SetTrigger("in"))
                .AddTo(_disposables);
        }
    }
}
