/*
 * Shows the time left in the current tournament as a bindable string updated once a second. The
 * end time is the tournament start plus the tournament length from static data, measured against
 * server time; after that the count runs down locally. When it runs out, the countdown restarts
 * from the current server time. A restart event from the tournament service also restarts it, from
 * the new start.
 */
using System;
using EZData;
using QuaneRel.Utils;
using Ninject;
using UniRx;
using UnityClient;
using UnityEngine;

namespace QuaneRel.UI.Menu.Leagues
{
    public class LeagueTimerContext : EZData.Context, IInitializable, IDisposable
    {
        private readonly INetworkManager _networkManager;

        public LeagueTimerContext(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        public void Initialize()
        {
            _networkManager.Client.MasterService.TournamentService.OnTournamentRestarted += OnLeagueRestarted;
            StartTimer(_networkManager.Client.MasterService.TournamentService.Current.StartedAt);
        }

        private void OnLeagueRestarted(Client.Tournaments.TournamentService service, Client.Tournaments.TournamentService.TournamentRestartedEventArgs args)
        {
            StartTimer(args.NewTournamentState.StartedAt);
        }

        /// <summary>
        /// Empty disposables let StartTimer and Dispose call Dispose before any timer exists.
        /// </summary>
        private IDisposable _timerDisposable = Disposable.Empty;
        private IDisposable _applicationFocusDisposable = Disposable.Empty;
        private double _leftTime = 0;

        private void StartTimer(DateTime startedAt)
        {
            // Disposing first keeps only one interval running, including when this is called from
            // inside the running tick.
            _timerDisposable.Dispose();

            var lifeTime = TimeSpan.FromSeconds(_networkManager.Client.StaticData.TournamentS);
            // Example: a start at 10:00, a length of 3600 seconds and server time 10:59:30 give 30
            // seconds left. A start older than the length gives a negative value, which the first
            // tick then treats as run out.
            _leftTime = (startedAt + lifeTime - _networkManager.Client.ServerUtcNow).TotalSeconds;

            RemainTime = TimerUtils.CovertTimeSpanToString(TimeSpan.FromSeconds(_leftTime), false, false, false);

            _timerDisposable = Observable.Interval(TimeSpan.FromSeconds(1)).Subscribe(_ =>
            {
                _leftTime--;

                RemainTime = TimerUtils.CovertTimeSpanToString(TimeSpan.FromSeconds(_leftTime), false, false, false);

                // Below one second the countdown starts again with the full length, counted from
                // now.
                if (_leftTime < 1)
                {
                    StartTimer(_networkManager.Client.ServerUtcNow);
                }
            });
        }

        /// <summary>
        /// Detaches the restart handler and stops the ticking.
        /// </summary>
        public void Dispose()
        {
            _networkManager.Client.MasterService.TournamentService.OnTournamentRestarted -= OnLeagueRestarted;
            _timerDisposable.Dispose();
            _applicationFocusDisposable.Dispose();
        }

        private readonly Property<string> _privateRemainTimeProperty = new Property<string>();

        public Property<string> RemainTimeProperty
        {
            get { return _privateRemainTimeProperty; }
        }

        public string RemainTime
        {
            get { return RemainTimeProperty.GetValue(); }
            set { RemainTimeProperty.SetValue(value, false); }
        }
    }
}
