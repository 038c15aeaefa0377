/*
 * Forwards a remote hero's aim-zone changes to the global crosshair handler. Configure subscribes
 * to the hero's death and aim-zone streams. A real zone locks the crosshair onto the billboard
 * sight transform, and death clears the stored zone.
 */
using UniRx;
using UnityClient.Heroes.Models;
using UnityClient.MeleeSystem;
using UnityEngine;
using Logger = SimpleLogger.Logger;

namespace QuaneRel.Heroes.Controllers
{
    public class RemoteHeroUnderSightController
    {
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private Hero _hero;

        private AimZone _currentAimZone = AimZone.None;
        private Transform _crosshairSight;

        public RemoteHeroUnderSightController()
        {
        }

        public void Configure(Hero hero, Transform crosshairSight)
        {
            _hero = hero;
            _crosshairSight = crosshairSight;

            _hero.IsDead.Where(v => v).Subscribe(_ => { Hero_OnDie(); })
                .AddTo(_disposables);
            _hero.UnderSightAimZone.Subscribe(Hero_OnUnderSight).AddTo(_disposables);
        }

        private void Hero_OnUnderSight(AimZone aimZone)
        {
            if (aimZone != AimZone.None)
            {
                Logger.Log<RemoteHeroUnderSightController>("player " + _hero.PlayerName + ", aimZone = " + aimZone, false);
            }
            _currentAimZone = aimZone;

            // Locking needs a ranged current attacker, a zone other than None and a living hero;
            // otherwise the crosshair is left unchanged.
            if (_hero.CurrentAttacker != null && !_hero.CurrentAttacker.Melee && _currentAimZone != AimZone.None && !_hero.IsDead.Value)

                global::UI.Match.Hud.Crosshair.ComplexCrosshairHandler.Instance.LockTarget(_currentAimZone, _crosshairSight);
        }

        private void Hero_OnDie()
        {
            _currentAimZone = AimZone.None;
        }


        public void Destroy()
        {
            // The crosshair goes back to search status before the subscriptions are dropped.
            global::UI.Match.Hud.Crosshair.ComplexCrosshairHandler.Instance.SetSearchTargetStatus();
            _disposables.Clear();
        }
    }
}
