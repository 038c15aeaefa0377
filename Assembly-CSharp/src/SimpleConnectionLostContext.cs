/*
 * Shows a connection-lost popup based on client state changes. A Disconnected state queues the
 * popup unless the loading screen is active, and an Authenticated state closes it. During the
 * early part of any match other than CoopFountain, state changes are ignored. Reconnect leaves the
 * match by resetting audio, showing the loading screen and loading the Intro scene, and
 * SetMatchContext decides whether the audio reset happens.
 */
using System;
using Assets.Scripts.Contexts.MenuContext.Popup;
using EZData;
using UnityClient;
using Ninject;
using UnityClient.Connection.Reconnect;
using UnityEngine;

public class SimpleConnectionLostContext : Context, IDisposable, IQueablePopup, IVisible
{
    private bool _canClose = true;

    public SimpleConnectionLostContext(INetworkManager networkManager, ShadowPopup shadowPopup, FinishMatchHandler finishMatchHandler)
    {
        _networkManager = networkManager;
        _finishMatchHandler = finishMatchHandler;
        _networkManager.Client.OnStateChangedHandler += client_OnStateChangedHandler;
        shadowPopup.Register(this);
    }

    #region Encapsultaion

    public Property<bool> VisibleProperty
    {
        get { return _privateVisibleProperty; }
    }
    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

    public bool Visible
    {
        get
        {
            return VisibleProperty.GetValue();
        }
        set
        {
            VisibleProperty.SetValue(value, false);
        }
    }
    
    private readonly INetworkManager _networkManager;
    #endregion

    private QuaneRel.InGame.GameMode _mode;

    private MatchContext _matchContext;
    private readonly FinishMatchHandler _finishMatchHandler;

    public void SetMatchContext(MatchContext matchContext)
    {
        _matchContext = matchContext;
    }


    private void client_OnStateChangedHandler(object sender, QuaneRel.Client.ValueChangedEventArgs<QuaneRel.Client.ClientState> e)
    {
        QuaneRel.Client.QuaneRelGame currentGame = _networkManager.Client.GameService.CurrentGame;
        // Changes while a non-CoopFountain game has MatchTime below 3000 are only logged: the
        // popup neither opens nor closes.
        if (currentGame != null && currentGame.GameType != QuaneRel.InGame.GameMode.CoopFountain &&
            currentGame.MatchTime < 3000)
        {
            SimpleLogger.Logger.Log<SimpleConnectionLostContext>("client_OnStateChangedHandler, MatchTime = " +
                                                                 currentGame.MatchTime);
            return;
        }

        SimpleLogger.Logger.Log<SimpleConnectionLostContext>("client_OnStateChangedHandler, (currentGame == null) = " +
                                                      (currentGame != null) + ", client state = " + e.Value);
        if (e.Value == QuaneRel.Client.ClientState.Disconnected && !LoadingManager.singleton.Active)
        {
            ShowPopup();
        }

        if (e.Value == QuaneRel.Client.ClientState.Authenticated)
        {
            // _canClose is set first because ShowPopup cleared it and ClosePopup only removes the
            // popup while it is true.
            _canClose = true;
            ClosePopup();
        }
    }

    public void Reconnect()
    {
        // Runs only after a match context was given: the audio manager is detached from its
        // parent, moved back to the origin and silenced before the scene is replaced.
        if (_matchContext != null)
        {
            AudioManager.Instance.transform.parent = null;
            AudioManager.Instance.transform.position = Vector3.zero;
            AudioManager.Instance.transform.rotation = Quaternion.identity;
            AudioManager.Instance.StopPlayBackGroundMusic();
            AudioManager.Instance.StopPlayAmbSound();
        }
        LoadingManager.singleton.Show(0, Language.Get("LOADING_INFO_LOADING", "localization"));
        FuseboxxManager.Instance.EventHadnler.RegisterUIEvent(UIParameter.Dialog_connectionlost, "reconnect");

        // LoadScene in its default single mode unloads the current scenes, replacing the match
        // with Intro.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Intro");
    }

    /// <summary>
    /// Removes the one handler the constructor attached to the client.
    /// </summary>
    public void Dispose()
    {
        _networkManager.Client.OnStateChangedHandler -= client_OnStateChangedHandler;
    }

    /// <summary>
    /// Injected after construction; ShowPopup and ClosePopup need it to be set.
    /// </summary>
    [Inject]
    public PopupQueue PopupQueue { get; set; }

    public void ShowPopup()
    {
        _canClose = false;
        PopupQueue.AddToQueue(this, false);
    }

    public void ClosePopup()
    {
        if(_canClose)
        {
            PopupQueue.RemoveFromQueue(this);
        }
    }
}
