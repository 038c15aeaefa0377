using QuaneRel.Context.Menu.Orden;
using UI.Menu.DailyChallenges;

namespace Tutorial.EventSystem
{
    /// <summary>
    /// Hands the screens that raise one-time hints to TutorialEventHandler, once the tutorial is
    /// over.
    /// </summary>
    public class TutorialEventMediator
    {
        private readonly TutorialEventHandler _eventHandler;
        private readonly ITutorialEventObservable[] _observables;
        private bool _configured;

        public TutorialEventMediator(TutorialEventHandler eventHandler, MatchSelectorContext matchSelector,
            EditOrdenContext editOrden, ChallengeStackContext challengeStack)
        {
            _eventHandler = eventHandler;
            _observables = new ITutorialEventObservable[] { matchSelector, editOrden, challengeStack };
        }

        public void Configure()
        {
            if (_configured)
            {
                return;
            }
            _configured = true;

            foreach (var observable in _observables)
            {
                _eventHandler.AddObservable(observable);
            }
        }
    }
}
