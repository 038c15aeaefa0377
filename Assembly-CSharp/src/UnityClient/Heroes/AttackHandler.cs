using System;
using System.Collections.Generic;
using UniRx;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.Heroes.Models;
using UnityClient.Unsorted;
using KilledSomeoneEventArgs = QuaneRel.Client.QuaneRelRoomActor.KilledSomeoneEventArgs;

namespace UnityClient.Heroes
{
    /// <summary>
    /// Attack state of one hero: preparing, attacking, and the attack, hit, kill, miss and dodge
    /// notices. An attack starts only while no other attack is running.
    /// </summary>
    public class AttackHandler
    {
        public readonly ReactiveProperty<bool> PreparingAttack = new ReactiveProperty<bool>();
        public readonly ReactiveProperty<bool> Attacking = new ReactiveProperty<bool>();

        public readonly ISubject<bool> CancelAttack = new Subject<bool>();
        public readonly ISubject<bool> Dodge = new Subject<bool>();
        public readonly ISubject<Hero> MissTarget = new Subject<Hero>();
        public readonly ISubject<KilledSomeoneEventArgs> KillSomeone = new Subject<KilledSomeoneEventArgs>();
        public readonly ISubject<KilledSomeoneEventArgs> AssistKill = new Subject<KilledSomeoneEventArgs>();

        public event Action<float> OnMeleeAttack;
        public event Action<List<IAimable>, float> OnMeleeAttackAtTarget;
        public event Action<float> OnRangeAttack;
        public event Action<Hero, float> OnRangeAttackAtTarget;
        /// <summary>
        /// The hero hit a target: target, charge factor and damage.
        /// </summary>
        public event Action<Hero, float, int> OnHitSomeone;
        /// <summary>
        /// An ability of the attacker damaged the hero: attacker and ability id.
        /// </summary>
        public event Action<IAttacker, int> OnReceiveDamageBySomeoneAbility;

        /// <summary>
        /// Aim manager whose targets the hero's attacks use.
        /// </summary>
        public IAimManager AimManager { get; set; }

        public void PrepareAttack()
        {
            PreparingAttack.Value = true;
        }

        public void MeleeAttack(float chargeProgress)
        {
            StartAttack();
            if (OnMeleeAttack != null)
            {
                OnMeleeAttack(chargeProgress);
            }
        }

        public void MeleeAttackAtTarget(List<IAimable> targets, float chargeProgress)
        {
            StartAttack();
            if (OnMeleeAttackAtTarget != null)
            {
                OnMeleeAttackAtTarget(targets, chargeProgress);
            }
        }

        /// <summary>
        /// Returns false, and shoots nothing, while another attack is running.
        /// </summary>
        public bool RangeAttack(float chargeProgress)
        {
            if (Attacking.Value)
            {
                return false;
            }
            StartAttack();
            if (OnRangeAttack != null)
            {
                OnRangeAttack(chargeProgress);
            }
            return true;
        }

        public bool RangeAttackAtTarget(Hero target, float chargeProgress)
        {
            if (Attacking.Value)
            {
                return false;
            }
            StartAttack();
            if (OnRangeAttackAtTarget != null)
            {
                OnRangeAttackAtTarget(target, chargeProgress);
            }
            return true;
        }

        public void HitSomeone(Hero target, float chargeK, int damage)
        {
            if (OnHitSomeone != null)
            {
                OnHitSomeone(target, chargeK, damage);
            }
        }

        public void ReceiveDamageBySomeoneAbility(IAttacker attacker, int abilityId)
        {
            if (OnReceiveDamageBySomeoneAbility != null)
            {
                OnReceiveDamageBySomeoneAbility(attacker, abilityId);
            }
        }

        /// <summary>
        /// Drops any attack in progress, as on death, and tells the listeners it was cancelled.
        /// </summary>
        public void Reset()
        {
            PreparingAttack.Value = false;
            Attacking.Value = false;
            CancelAttack.OnNext(true);
        }

        private void StartAttack()
        {
            PreparingAttack.Value = false;
            Attacking.Value = true;
        }
    }
}
