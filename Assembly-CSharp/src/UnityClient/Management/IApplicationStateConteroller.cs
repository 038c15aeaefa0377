/*
 * Holds the application state as a reactive value that can be read and observed. It can change
 * state, load the main menu or a match, and check whether a given client state is valid.
 */
using System;
using UniRx;
using QuaneRel.Client;

namespace UnityClient.Management
{
    public interface IApplicationStateConteroller : IConfigurable, IReadOnlyReactiveProperty<ApplicationState>, System.IObservable<ApplicationState>
    {
        void ChangeState(ApplicationState state);
        bool ClientStateIsValid(ClientState clientState);
        void LoadMainMenu();
        void LoadMatch();
    }
}
