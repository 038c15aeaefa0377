using System;
using QuaneRel.Client;
using UniRx;
using UnityEngine.SceneManagement;

namespace UnityClient.Management
{
    /// <summary>
    /// The application state, observable, and the scene switches between menu and match.
    /// </summary>
    public class ApplicationStateConteroller : IApplicationStateConteroller
    {
        private const string LOADING_SCENE = "LoadingScene";
        private const string MENU_SCENE = "main";

        private readonly ReactiveProperty<ApplicationState> _state = new ReactiveProperty<ApplicationState>(ApplicationState.MenuLoading);

        public ApplicationState Value
        {
            get { return _state.Value; }
        }

        public bool HasValue
        {
            get { return true; }
        }

        public IDisposable Subscribe(System.IObserver<ApplicationState> observer)
        {
            return _state.Subscribe(observer);
        }

        /// <summary>
        /// Starts over from the menu loading state.
        /// </summary>
        public void Configure()
        {
            ChangeState(ApplicationState.MenuLoading);
        }

        public void ChangeState(ApplicationState state)
        {
            _state.Value = state;
        }

        /// <summary>
        /// While a match loads or runs, the client must be on the game server; elsewhere any state
        /// will do.
        /// </summary>
        public bool ClientStateIsValid(ClientState clientState)
        {
            if (Value != ApplicationState.MatchLoading && Value != ApplicationState.Match)
            {
                return true;
            }
            return clientState == ClientState.ConnectingToGameserver || clientState == ClientState.ConnectedToGameserver ||
                   clientState == ClientState.Joining || clientState == ClientState.Joined;
        }

        public void LoadMainMenu()
        {
            ChangeState(ApplicationState.MenuLoading);
            SceneManager.LoadScene(MENU_SCENE);
        }

        public void LoadMatch()
        {
            ChangeState(ApplicationState.MatchLoading);
            MainEntryPoint.Instance.MatchLoading = true;
            SceneManager.LoadScene(LOADING_SCENE);
        }
    }
}
