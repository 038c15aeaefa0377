/*
 * Reacts to the application being paused and resumed. A pause stores the realtime timestamp and
 * schedules local notifications. A resume cancels them and sends retention analytics after an
 * absence of an hour or more. For pauses of at least 0.2 seconds while matching, in a match or
 * loading one, it shows the connection splash and tears the match session down.
 * DisconnectFromMatch subscribes ReloadScene to client state changes, and that subscription in
 * _disposable is cleared on each resume and on reload.
 */
using System;
using Ninject;
using Ninject.Syntax;
using UniRx;
using UnityClient;
using QuaneRel.Matching;
using Notifications;
using QuaneRel.Client;
using UnityClient.Management;
using UnityClient.Messaging;
using UnityEngine;
using Analytics;

public class ApplicationPauseHandler : IInitializable, IDisposable
{
    /// <summary>
    /// Both delays are in seconds and are compared against differences of
    /// Time.realtimeSinceStartup.
    /// </summary>
    private const float DISCONNECTING_DELAY = 0.2f;
    private const float ESCAPE_SESSION_DELAY = 3600.0f;
    private const string SCENE_NAME = "main";

    private readonly CompositeDisposable _disposable;
    private readonly IKernel _kernel;
    private readonly INetworkManager _networkManager;
    private readonly IApplicationStateConteroller _stateConteroller;

    /// <summary>
    /// Realtime of the latest pause; it stays 0 until the first pause, so a resume with no prior
    /// pause measures from startup.
    /// </summary>
    private float _pauseTimestamp;

    private ConnectionSplashContext _splashContext;
    private MatchingScreenContext _matchingContext;
    private FinishMatchHandler _finishMatchHandler;
    private INotificationsManager _notificationsManager;
    private AnalyticsManager _analyticsManager;

    public ApplicationPauseHandler(IKernel kernel, INetworkManager networkManager,
        IApplicationStateConteroller stateConteroller)
    {
        _kernel = kernel;
        _networkManager = networkManager;
        _stateConteroller = stateConteroller;

        _disposable = new CompositeDisposable();
    }

    /// <summary>
    /// Handler dereferences all five of these fields, so this must run before the first Handler
    /// call.
    /// </summary>
    public void Initialize()
    {
        _finishMatchHandler = _kernel.Get<FinishMatchHandler>();
        _matchingContext = _kernel.Get<MatchingScreenContext>();
        _splashContext = _kernel.Get<ConnectionContext>().ConnectionSplash;
        _notificationsManager = _kernel.Get<INotificationsManager>();
        _analyticsManager = _kernel.Get<AnalyticsManager>();
    }

    public void Dispose()
    {
        _disposable.Dispose();
    }

    public void Handler(bool onPause)
    {
        SimpleLogger.Logger.Log<ApplicationPauseHandler>("Handler -> onPause = " + onPause, false);

        // Measured before the timestamp is updated, and only the resume branch uses it. Example:
        // paused at 100 s and resumed at 3800 s gives 3700, which passes both thresholds.
        float deltaTimePause = Time.realtimeSinceStartup - _pauseTimestamp;
        if (onPause)
        {
            _pauseTimestamp = Time.realtimeSinceStartup;

            _notificationsManager.SheduleLocalNotifications();
        }
        else
        {
            _notificationsManager.CancelLocalNotifications();

            if (deltaTimePause >= ESCAPE_SESSION_DELAY)
            {
                _analyticsManager.SocialEvent.RetentionUpdate();
                _analyticsManager.SocialEvent.SecondSession();
            }

            // A resume within 0.2 s of the pause, such as 0.1 s, ends here with the network state
            // untouched.
            if (deltaTimePause < DISCONNECTING_DELAY)
            {
                return;
            }

            // Drops any reload subscription left by an earlier resume before a new one can be
            // made.
            _disposable.Clear();

            if (_networkManager.Client == null)
            {
                return;
            }

            // Tear-down goes ahead only if the matching screen is shown, a match is active or a
            // match is loading.
            if (!_matchingContext.Visible && !_finishMatchHandler.MatchIsActive && !MainEntryPoint.Instance.MatchLoading)
            {
                Debug.Log("Nothing to disconnect");
                return;
            }

            _splashContext.Visible = true;

            if (_matchingContext.Visible)
            {
                _matchingContext.Unsubscribe();
            }

            this.DisconnectFromMatch();
        }
    }

    private void DisconnectFromMatch()
    {
        _finishMatchHandler.Finish();

        // Subscribes before disconnecting or leaving, so the Disconnected transition caused below
        // (after leaving, ConnectingToMasterserver) is not missed.
        Observable.FromEvent<EventHandler<ValueChangedEventArgs<ClientState>>, ValueChangedEventArgs<ClientState>>(
                h => (sender, e) => h(e), h => _networkManager.Client.OnStateChangedHandler += h,
                h => _networkManager.Client.OnStateChangedHandler -= h)
            .Select(e => e.Value)
            .Where(state => state == ClientState.Disconnected || state == ClientState.ConnectingToMasterserver)
            .Subscribe(_ => ReloadScene())
            .AddTo(_disposable);

        if (_networkManager.Client.GameService.CurrentGame == null)
        {
            // If the client is already leaving the game server, Disconnect is not called and the
            // menu is reloaded at once.
            if (_networkManager.Client.State != ClientState.DisconnectingFromGameserver)
            {
                _networkManager.Client.Disconnect();
            }
            else
            {
                this.ReloadScene();
            }

            return;
        }

        _networkManager.Client.GameService.LeaveGame(true);

        SimpleLogger.Logger.Log<ApplicationPauseHandler>("DisconnectFromMatch", false);
    }

    private void ReloadScene()
    {
        // Clears the state subscription first so a later Disconnected event cannot reload the menu
        // again.
        _disposable.Clear();
        _networkManager.EnableUpdate = false;

        MainEntryPoint.Instance.MatchLoading = false;
        // Listeners to ReloadGameAfterPauseMessage receive it before the main menu is loaded.
        MessageBus.Global.Post(this, new ReloadGameAfterPauseMessage());

        _stateConteroller.LoadMainMenu();
    }
}
