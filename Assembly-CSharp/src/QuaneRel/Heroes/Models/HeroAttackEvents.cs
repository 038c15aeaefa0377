/*
 * Collects a hero's attack outcomes. Misses, kills, assists and dodges go out through UniRx
 * subjects that any number of observers can subscribe to. Hits and ability damage go through plain
 * delegate fields, which the internal raise methods call only when a handler is set.
 */
using System;
using UniRx;
using QuaneRel.Client;
using UnityClient.Heroes.Models;
using UnityEngine;
using UnityClient.Unsorted;

namespace QuaneRel.Heroes.Models
{
    public class HeroAttackEvents
    {
        public readonly ISubject<Hero> MissTarget = new Subject<Hero>();
        public readonly ISubject<QuaneRelRoomActor.KilledSomeoneEventArgs> KillSomeone = new Subject<QuaneRelRoomActor.KilledSomeoneEventArgs>();
        public readonly ISubject<QuaneRelRoomActor.KilledSomeoneEventArgs> AssistKill = new Subject<QuaneRelRoomActor.KilledSomeoneEventArgs>();

        internal void ReceiveDamageBySomeoneAbility(IAttacker attacker, int abilityId)
        {
            if (OnReceiveDamageBySomeoneAbility != null) OnReceiveDamageBySomeoneAbility(attacker, abilityId);
        }
        internal void HitSomeone(IAttacker attacker, float chargeK, int damage)
        {
            if (OnHitSomeone != null) OnHitSomeone(attacker, chargeK, damage);
        }
        internal void HitSomeoneByAbility(IAttacker attacker, int abilityId)
        {
            if (OnHitSomeoneByAbility != null) OnHitSomeoneByAbility(attacker, abilityId);
        }

        /// <summary>
        /// These are public delegate fields, not events, so assigning with = replaces every earlier
        /// handler; use += to keep them.
        /// </summary>
        public Action<IAttacker, int> OnReceiveDamageBySomeoneAbility;
        public Action<IAttacker, float, int> OnHitSomeone;
        public Action<IAttacker, int> OnHitSomeoneByAbility;

        public readonly ISubject<bool> Dodge = new Subject<bool>();
    }
}
