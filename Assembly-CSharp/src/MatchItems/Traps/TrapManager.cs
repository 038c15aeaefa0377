/*
 * Watches the players of the current game for ability use and incoming damage, acting only on the
 * two trap abilities listed in _trapsIds. Configure subscribes the events of each non-null room
 * actor, and Deactivate removes them. Configure calls Deactivate first, so configuring again for a
 * new game does not leave the old handlers attached. On a trap ability, it looks up the linked
 * effect entity in the talents effects database and logs an error when that entity is missing or
 * lists no self effects.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JetBrains.Annotations;
using Databases;
using ExitGames.Client.Photon.LoadBalancing;
using QuaneRel.Client;
using QuaneRel.Databases.Base;
using QuaneRel.Databases.TalentsEffects;
using QuaneRel.Events.Game;

namespace MatchItems.Traps
{
    public class TrapManager
    {
        private readonly Database _database;

        /// <summary>
        /// Ability ids treated as traps; OnAbilityUsed ignores any other ability.
        /// </summary>
        private readonly int[] _trapsIds = new []
        {
            (int)AbilitiesIdList.HiddenTrap,
            (int)AbilitiesIdList.Electric,
        };

        /// <summary>
        /// True from Configure until Deactivate clears the game.
        /// </summary>
        private bool IsConfigured { get { return _currentGame != null; } }

        [CanBeNull]
        private IEnumerable<QuaneRelRoomActor> _buffsManagers;

        private QuaneRelGame _currentGame;

        public TrapManager([NotNull] DatabaseProvider provider)
        {
            _database = provider.GetDatabase("GameEntities/Databases/TalentsEffectsDatabase");
        }

        public void Configure([NotNull] QuaneRelGame currentGame)
        {
            Deactivate();

            _currentGame = currentGame;
            
            var players = ((Room)currentGame).Players.Cast<QuaneRelRoomActor>();
            _buffsManagers = players.Where(a => a != null);
            foreach (var buffsManager in _buffsManagers)
            {
                buffsManager.OnAbilityUsed += OnAbilityUsed;
                buffsManager.OnIncomingDamage += OnIncomingDamage;
            }
        }

        public void Deactivate()
        {
            // Nothing to undo before the first Configure or after an earlier Deactivate.
            if (_buffsManagers == null) return;

            foreach (var buffsManager in _buffsManagers)
            {
                buffsManager.OnAbilityUsed -= OnAbilityUsed;
                buffsManager.OnIncomingDamage -= OnIncomingDamage;
            }
            _buffsManagers = null;

            _currentGame = null;
        }

        private void OnAbilityUsed(QuaneRelRoomActor sender, QuaneRelRoomActor.AbilityUsedEventArgs args)
        {
            var id = args.AbilitySettings.DbEntity.Id;

            var isPresent = _trapsIds.Any(x => x == id);
            if (isPresent == false) return;

            var talentEffectDb = _database.GetEntity<LinkageFxEntity>(e => e.HasId(id));

            if (talentEffectDb.IsNullOrEmpty() || talentEffectDb.SelfFxIds.Length == 0)
            {
                Debug.LogErrorFormat("Effects database has no an entity with id {0}", id);
                return;
            }
        }

        private void OnIncomingDamage(DamageAppliedEvent @event)
        {
            if (!IsConfigured || @event.AttackType != AttackType.Ability)
            {
                return;
            }
        }
    }
}
