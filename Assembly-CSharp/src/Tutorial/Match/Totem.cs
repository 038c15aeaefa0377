/*
 * Models the tutorial totem as an aimable, damageable target. The constructor places it at a fixed
 * position, and ConfigureBillboard links the billboard and resets health to the maximum.
 * HandleDamage subtracts health only while IsDamaged is set. Ordinary health changes go out
 * through OnHPChanged, while reaching zero raises OnDestroyed, hides the billboard, sets IsDead
 * and destroys the object. OnHandleDamaged fires after every accepted hit, including the fatal
 * one.
 */
using System;
using UnityClient.Common;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.MeleeSystem;
using UnityClient.Unsorted;
using UnityEngine;
using UniRx;
using Uniject;
using Tutorial.Match.UI;

namespace Tutorial.Match
{
    public class Totem : TestableComponent, IAimable, ITransformable
    {
        private const int incomingDamage = 100;

        public Totem(TestableGameObject obj, int maxHealth) : base(obj)
        {
            _maxHealth = maxHealth;
            obj.transform.Position = new Vector3(0.051f, 1.2f, 14.394f);
            obj.name = "Totem";
        }

        public event Action<IAttacker, int, float, int> OnDamaged;

        private readonly int _maxHealth;
        public int MaxHealth
        {
            get
            {
                return _maxHealth;
            }
        }

        /// <summary>
        /// Stays 0 until ConfigureBillboard sets it to the maximum, so the billboard has to be
        /// configured before damage is applied.
        /// </summary>
        public  int CurrentHealh { get; private set; }

        private TotemBillboard _infoBillboard;
        public TotemBillboard Billboard
        {
            get
            {
                return _infoBillboard;
            }
        }

        public void ConfigureBillboard(TotemBillboard infoBillboard)
        {
            _infoBillboard = infoBillboard;
            _infoBillboard.SetTotem(this);
            _infoBillboard.SetAnchorPoint(Obj.transform);
            // Health is reset here, and the event reports the full value to any listener.
            CurrentHealh = _maxHealth;

            if (OnHPChanged != null)
                OnHPChanged(CurrentHealh);
        }

        private void localHero_OnMeleeAttack(float chargeProgress)
        {
            HandleDamage(incomingDamage);
        }

        public event Action OnDestroyed;

        public event Action<int> OnHPChanged;

        public event Action<int> OnHandleDamaged;

        public bool IsDamaged { get; set; }

        public void HandleDamage(int damage)
        {
            // Hits that arrive before IsDamaged is set are dropped without raising any event.
            if (!IsDamaged)
                return;

            CurrentHealh -= damage;

            // Example: with max health 300 and 100 per hit, the values go 200, 100, then 0, and
            // the third hit takes the destroy branch.
            if (CurrentHealh > 0)
            {
                if (OnHPChanged != null)
                    OnHPChanged(CurrentHealh);
            }
            else
            {
                // Clamped so an overshooting hit, such as 100 damage at 50 health, leaves 0 rather
                // than -50.
                CurrentHealh = 0;

                if (OnDestroyed != null)
                    OnDestroyed();

                _infoBillboard.Visible = false;
                IsDead.Value = true;

                // The object is destroyed last, after OnDestroyed subscribers and the billboard
                // update have run.
                Obj.Destroy();
            }

            if (OnHandleDamaged != null)
                OnHandleDamaged(damage);
        }

        private readonly ReactiveProperty<AimZone> _underSight = new ReactiveProperty<AimZone>();
        public ReactiveProperty<AimZone> UnderSight { get { return _underSight; } }

        private readonly ReactiveProperty<bool> _isDead = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> IsDead { get { return _isDead; } }

        public IAimable Target { get; set; }

        public int ActorId { get { return -1; } }

        public Uniject.ITransform Transform
        {
            get { return Obj.transform; }
        }

        public Vector3 Position
        {
            get { return Obj.transform.Position; }
        }

        public string PlayerName { get { return "Door"; } }

        /// <summary>
        /// Targetable from the start; nothing in this class changes it.
        /// </summary>
        private readonly ReactiveProperty<bool> _canBeTargeted = new ReactiveProperty<bool>(true);
        public ReactiveProperty<bool> CanBeTargeted
        {
            get
            {
                return _canBeTargeted;
            }
        }

        public ReactiveProperty<AimZone> UnderSightAimZone
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public IAttacker CurrentAttacker
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }
    }
}
