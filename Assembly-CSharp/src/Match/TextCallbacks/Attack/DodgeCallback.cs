using UniRx;
using UnityClient;
using UnityClient.GameMatch;

namespace Match.TextCallbacks.Attack
{
    /// <summary>
    /// Plays the dodge notice whenever the local hero dodges an attack, from game start to match
    /// end.
    /// </summary>
    public class DodgeCallback
    {
        private readonly MatchManager _matchManager;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public DodgeCallback(INetworkManager networkManager, MatchManager matchManager)
        {
            _matchManager = matchManager;
            networkManager.Client.GameService.OnGameStarted += OnGameStarted;
            networkManager.Client.GameService.OnMatchFinished += _disposables.Clear;
        }

        private void OnGameStarted()
        {
            _disposables.Clear();
            _matchManager.LocalMediator.Hero.AttackHandler.Dodge
                .Subscribe(_ => CallbackTransformContainer.Instance.Dodge.SetTrigger("in"))
                .AddTo(_disposables);
        }
    }
}
