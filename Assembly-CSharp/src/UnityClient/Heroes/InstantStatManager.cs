/*
 * Gathers per-hero match statistics. Each LocalStatisticHandler copies identity fields from its
 * hero on Configure, adds a death every time IsDead emits true, and registers itself with the
 * manager. MatchResults builds a new result with one Stats entry per registered handler, in
 * registration order. Clear stops the death counting but keeps the handlers and the counts already
 * taken.
 */
using System.Collections.Generic;
using System.Linq;
using QuaneRel;
using QuaneRel.Client;
using SimpleLogger;
using UnityClient.Heroes.Models;
using UniRx;
using Uniject;

namespace UnityClient.Heroes
{
    public class InstantStatManager
    {
        private readonly List<LocalStatisticHandler> _statisticHandlers = new List<LocalStatisticHandler>();

        #region Properties

        public MatchResults MatchResults
        {
            get
            {
                // Each access builds a fresh MatchResults from the handlers' current Stats.
                return new MatchResults
                {
                    Stats = _statisticHandlers.Select(s => s.Stats).ToList().ToArray()
                };
            }
        }

        #endregion

        public void Add(LocalStatisticHandler statisticHandler)
        {
            _statisticHandlers.Add(statisticHandler);
        }

        public void Clear()
        {
            // Delegates to each handler, which only disposes its subscriptions.
            for (int i = 0; i < _statisticHandlers.Count; i++)
            {
                _statisticHandlers[i].Clear();
            }
        }
    }

    public class LocalStatisticHandler
    {
        private readonly InstantStatManager _statManager;
        private Hero _owner;
        private readonly StatsEntry _stats = new StatsEntry(1);

        private readonly UniRx.CompositeDisposable _disposables = new UniRx.CompositeDisposable();

        public LocalStatisticHandler(InstantStatManager statManager)
        {
            _statManager = statManager;
        }

        public StatsEntry Stats { get { return _stats; } }

        public void Configure(Hero owner)
        {
            _owner = owner;

            _stats.Nick = _owner.PlayerName;
            _stats.ActorNr = owner.ActorId;
            _stats.ClassId = _owner.CharacterClassId;
            _stats.Country = _owner.Country;
            _stats.Team = owner.TeamId;

            _owner.IsDead
                .Where(v => v)
                .Subscribe(_ =>
                {
                    // Each true value that IsDead emits adds one death.
                    _stats.Deaths += 1;
                })
                .AddTo(_disposables);

            // Registration happens here, so a handler that is never configured is absent from
            // MatchResults.
            _statManager.Add(this);

            Logger.Log("owner " + _owner.PlayerName, false);
        }

        public void Clear()
        {
            // Disposes the IsDead subscription but keeps the counted deaths and leaves the handler
            // in the manager's list.
            _disposables.Clear();
        }
    }
}
