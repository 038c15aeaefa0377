/*
 * Base attack controller. Configure binds the hero and its dummy, and MakeAttack sets Attacking to
 * true and reports success; subclasses can override both. A success callback is stored through
 * SetAttackSucceedAction, and Clear drops it but leaves Attacking as it is. The base class never
 * sets Attacking back to false.
 */
using System;
using System.Collections.Generic;
using QuaneRel.Client.Serialization;
using QuaneRel.Db.Model;
using QuaneRel.Db.Model.AbilitySettings;
using QuaneRel.Events;
using QuaneRel.Events.Game;
using QuaneRel.Heroes.Dummies;
using QuaneRel.Shared;
using UnityClient.AudioSystem;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.Heroes.Models;
using UnityClient.MeleeSystem;
using UnityClient.Unsorted;
using UniRx;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

namespace QuaneRel.Heroes.Controllers
{
    public class BasicHeroAttackController
    {
        protected Hero _hero;
        protected HeroDummy _dummy;
        protected Action _attackSucceedAction;

        public ReactiveProperty<bool> Attacking = new ReactiveProperty<bool>();

        public virtual void Configure(Hero hero, HeroDummy dummy)
        {
            _hero = hero;
            _dummy = dummy;
        }

        public virtual bool MakeAttack(List<IAimable> targets)
        {
            Attacking.Value = true;
            return true;
        }

        public void SetAttackSucceedAction(Action attackSucceedAction)
        {
            _attackSucceedAction = attackSucceedAction;
        }

        public virtual void Clear()
        {
            _attackSucceedAction = null;
        }

    }
}
