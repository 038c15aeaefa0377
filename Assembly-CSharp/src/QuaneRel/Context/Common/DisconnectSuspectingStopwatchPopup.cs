/*
 * Watches the client's DisconnectSuspectingStopwatch value every frame once Configure has been
 * called. A non-null value shows a loading bar and starts a single timer of waitMs milliseconds.
 * If the value returns to null first, the timer is cancelled and the bar is cleared; otherwise the
 * timer stops watching and forces the client to disconnect. When the client next reaches
 * Authenticated, watching resumes and any pending timer is cancelled.
 */
using EZData;
using QuaneRel.Client;
using Ninject;
using SimpleLogger;
using UnityClient;
using UnityClient.Connection.Reconnect;
using UnityClient.Store;
using System;
using UniRx;
using UnityClient.Store.IAP.Classes;

namespace QuaneRel.Context.Common
{
    /// <summary>
    /// Manages the popup, that appears, when it seems that communication with server is failing.
    /// It uses client.DisconnectSuspectingStopwatch property to precess this data.
    /// </summary>
    public class DisconnectSuspectingStopwatchPopup : EZData.Context
    {
        private readonly INetworkManager _networkManager;
        private readonly DialogPopup _dialogPopup;
        private readonly LoadingBarContext _loadingBar;
        private IDisposable _disconnectSuspectingStopwatchDisposable = Disposable.Empty;
        private bool _activated;
        private readonly ReconnectManager _reconnectManager;
        private readonly int _waitMs;

        /// <summary>
        /// While false, the Where filters drop every stopwatch change, so no bar or timer starts.
        /// </summary>
        protected bool _enabled = true;

        public DisconnectSuspectingStopwatchPopup(INetworkManager networkManager,
            DialogPopup dialogPopup,
            LoadingBarContext loadingBar,
            ReconnectManager reconnectManager, int waitMs)
        {
            _networkManager = networkManager;
            _dialogPopup = dialogPopup;
            _loadingBar = loadingBar;
            _reconnectManager = reconnectManager;
            _waitMs = waitMs;
        }

        /// <summary>
        /// Must be called once before anything happens; the constructor subscribes to nothing.
        /// </summary>
        public void Configure()
        {
            _disconnectSuspectingStopwatchDisposable = _networkManager.Client.ObserveEveryValueChanged(c=>c.DisconnectSuspectingStopwatch).Where(v=>_enabled).Subscribe(DisconnectSuspectingStopwatchChanged);
            _networkManager.Client.OnStateChangedHandler += client_OnStateChangedHandler;
        }

        private IDisposable _timerDisposable;
        private void StartDisconnectTimer()
        {
            // Only one timer runs at a time: further non-null values, such as a stopwatch that
            // keeps changing, do not restart it, so the wait counts from the first suspicion. With
            // waitMs 5000 and changes at 0 s and 2 s, the disconnect still comes at 5 s.
            if (_timerDisposable == null)
            {
                _timerDisposable = Observable.Timer(TimeSpan.FromMilliseconds(_waitMs)).Subscribe(_ =>
                {
                    // Stops watching first, so the disconnect's own stopwatch changes do not start
                    // a new timer. A later Authenticated state subscribes again.
                    _disconnectSuspectingStopwatchDisposable.Dispose();
                    _timerDisposable.Dispose();
                    _timerDisposable = null;
                    Logger.Log<DisconnectSuspectingStopwatchPopup>("DisconnectSuspectingStopwatchChanged -> Force client disconnect.");
                    _loadingBar.SetLoading(false);
                _networkManager.Client.Disconnect();
                });
            }
        }

        private void DisconnectSuspectingStopwatchChanged(int? val)
        {
            if (val != null)
            {
                // Marks that the bar was shown, so a null value clears it only after a suspicion
                // and not on every reset.
                _activated = true;
                StartDisconnectTimer();
                _loadingBar.SetLoading(true, "Connection interrupted");
            }
            else
            {
                // Cancels the pending forced disconnect once communication recovers and clears
                // the loading bar.
                if (_activated)
                {
                    if (_timerDisposable != null)
                    {
                        _timerDisposable.Dispose();
                        _timerDisposable = null;
                    }

                    _loadingBar.SetLoading(false);
                    _activated = false;
                }
            }
        }

        private void client_OnStateChangedHandler(object sender, ValueChangedEventArgs<ClientState> e)
        {
            if (e.Value == ClientState.Authenticated)
            {
                // Disposes the old subscription before creating the new one so that values are
                // never handled twice, and restores the watching that the timer callback stopped.
                _disconnectSuspectingStopwatchDisposable.Dispose();
                _disconnectSuspectingStopwatchDisposable = _networkManager.Client.ObserveEveryValueChanged(c => c.DisconnectSuspectingStopwatch).Where(v=>_enabled).Subscribe(DisconnectSuspectingStopwatchChanged);

                if (_timerDisposable != null)
                {
                    _timerDisposable.Dispose();
                    _timerDisposable = null;
                }
            }
        }
    }
}
