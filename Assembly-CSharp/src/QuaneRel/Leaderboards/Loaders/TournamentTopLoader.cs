/*
 * Fetches the tournament top from the master service and reports it through OnLoaded. Listeners
 * get null when the client is not authenticated, when the response has no result, or when no
 * answer comes within ten seconds. A halt timer races the response: whichever runs first ends the
 * other, so each request reports at most once. The last good result stays in TournamentTop for
 * loaders that read it later.
 */
using System;
using QuaneRel.Operations.Master;
using SimpleLogger;
using UniRx;
using UnityClient;

namespace QuaneRel.Leaderboards.Loaders
{
    public class TournamentTopLoader : IDisposable
    {
        private readonly INetworkManager _networkManager;
        /// <summary>
        /// Non-null while a request waits for its answer; the response handler uses it to tell
        /// whether the timer or Dispose already ended the request.
        /// </summary>
        private IDisposable _haltDisposable;

        public TournamentTopLoader(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        public GetTournamentTopResponse TournamentTop { get; private set; }

        public event Action<GetTournamentTopResponse> OnLoaded;

        public void Load()
        {
            // Without an authenticated client no request is sent, and listeners get null at once.
            if (_networkManager.Client.State != global::QuaneRel.Client.ClientState.Authenticated)
            {
                if (OnLoaded != null)
                {
                    OnLoaded(null);
                }

                return;
            }

            // The timer starts before the request, so even a request that never answers ends in an
            // OnLoaded call.
            ScheduleHalt();

            _networkManager.Client.MasterService.TournamentService.RequestTop()
                .OnReceived += res =>
                {
                    // A null here means the timer fired or Dispose ran first; the late response is
                    // then dropped and TournamentTop is left as it was.
                    if (_haltDisposable != null)
                    {
                        _haltDisposable.Dispose();
                        _haltDisposable = null;
                    }
                    else
                    {
                        return;
                    }

                    // On failure TournamentTop keeps its previous value; only the listeners see
                    // null.
                    if (res.HasResult)
                    { 
                        TournamentTop = res.Result;
                        Logger.Log("TournamentTop loaded");

                        if (OnLoaded != null)
                        {
                            OnLoaded(TournamentTop);
                        }
                    }
                    else
                    {
                        Logger.Log<TournamentTopLoader>("Error in tournament data request: no response");

                        if (OnLoaded != null)
                        {
                            OnLoaded(null);
                        }
                    }
                };
        }

        private void ScheduleHalt()
        {
            // A second Load replaces the waiting timer instead of running two.
            if (_haltDisposable != null)
            {
                _haltDisposable.Dispose();
            }

            _haltDisposable = Observable.Timer(TimeSpan.FromSeconds(10))
                .Subscribe(_ =>
                {
                    Logger.Log<TournamentTopLoader>("Halt tournament data request: too long response");
                    // Clearing the field makes a response that arrives after the ten seconds drop
                    // out at the check in Load.
                    _haltDisposable.Dispose();
                    _haltDisposable = null;

                    if (OnLoaded != null)
                    {
                        OnLoaded(null);
                    }
                });
        }

        /// <summary>
        /// Cancels a waiting timer and clears the field, so neither a late response nor the timer
        /// calls OnLoaded after disposal.
        /// </summary>
        public void Dispose()
        {
            if (_haltDisposable != null)
            {
                _haltDisposable.Dispose();
                _haltDisposable = null;
            }
        }
    }
}
