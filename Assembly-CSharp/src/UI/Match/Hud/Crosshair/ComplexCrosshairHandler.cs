/*
 * Coordinates the inner and outer sights of the ranged-hero crosshair, switching them between a
 * search animation and locking onto a remote sight transform. Configure must run first: it hands
 * the local mediator to both sights, hides the whole object for melee heroes, and otherwise feeds
 * hero speed, death and aim-zone status into the sights. SetSearchTargetStatus, LockTarget, Reset
 * and Destroy each first cancel the pending frame timers held in _moveFinished and
 * _lockDisposable, so a newer call replaces an unfinished earlier one. The handler's Animator is
 * enabled or disabled a few Update frames after each switch, and the sights act in between.
 */
using System;
using QuaneRel.Heroes.Mediators;
using UI.Match.Hud.Crosshair.Sight;
using UniRx;
using UnityClient.Heroes.Models;
using UnityClient.MeleeSystem;
using UnityEngine;

namespace UI.Match.Hud.Crosshair
{
    public class ComplexCrosshairHandler : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; a later instance's Awake replaces it.
        /// </summary>
        public static ComplexCrosshairHandler Instance;
        public InnerSight InnerSight;
        public OuterSight OuterSight;
        public Animator Animator;

        /// <summary>
        /// Passed to both sights whenever search status is entered.
        /// </summary>
        public Vector3 SearchTargetPotision;

        /// <summary>
        /// Holds the subscriptions made in Configure; only Destroy clears it.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private Hero _owner;

        /// <summary>
        /// Pending three-frame timer from SetSearchTargetStatus; it is disposed before every state
        /// change so a stale timer cannot re-enable the Animator with the search flag.
        /// </summary>
        private IDisposable _moveFinished = Disposable.Empty;
        private UnityClient.GameMatch.ShootSystem.IAimManager _rangeLocalAimManager;
        /// <summary>
        /// Holds the nested one-frame timers from LockTarget; Clear disposes them but keeps the
        /// container usable for the next lock.
        /// </summary>
        private CompositeDisposable _lockDisposable = new CompositeDisposable();

        private void Awake()
        {
            Instance = this;
        }

        public void Configure(LocalHeroMediator localMediator)
        {
            _owner = localMediator.Hero;
            InnerSight.SetLocalMediator(localMediator);
            OuterSight.SetLocalMediator(localMediator);

            // Melee heroes get no crosshair: the object is deactivated and no subscriptions are
            // made, so later calls act on a hidden object.
            if (_owner.Melee)
            {
                Visible = false;
                return;
            }

            _owner.UnitySpeed.Subscribe(owner_OnUnitySpeedChanged).AddTo(_disposables);
            _owner.IsDead.Subscribe(owner_OnDie).AddTo(_disposables);
            // Starts in search status before any aim update arrives.
            SetSearchTargetStatus();

            // Only entry into the potential zone while alive sends the crosshair back to search
            // status here; locking onto a target is done through LockTarget.
            localMediator.AimManager.TargetStatus
                         .Where(s => s == AimZone.PotentialAimZone && !_owner.IsDead.Value)
                         .Subscribe(_ => SetSearchTargetStatus()).AddTo(_disposables);
        }
        
        private void owner_OnUnitySpeedChanged(float speed)
        {
            InnerSight.SetHeroSpeed(speed);
            OuterSight.SetHeroSpeed(speed);
            // The speed parameter is written only while the Animator is enabled, which
            // SetSearchTargetStatus and LockTarget switch on and off.
            if (Animator.enabled) Animator.SetFloat("herospeed", speed);
        }

        private void owner_OnDie(bool val)
        {
            // On death both sights return to their original parent at zero offset before being
            // hidden; a false value only shows them again.
            if (val) ResetPosition();
            InnerSight.Visible = !val;
            OuterSight.Visible = !val;
        }

        public void ResetPosition()
        {
            InnerSight.ResetPosition();
            InnerSight.Reset();
            OuterSight.ResetPosition();
            OuterSight.Reset();
        }
        
        public void SetSearchTargetStatus()
        {
            _moveFinished.Dispose();
            _lockDisposable.Clear();
            
            InnerSight.SetSearchTargetStatus(SearchTargetPotision);
            OuterSight.SetSearchTargetStatus(SearchTargetPotision);
            
            // Three Update frames after the sights start sliding back, the Animator is enabled
            // with the search flag set; disposing _moveFinished cancels this if another state
            // arrives first.
            _moveFinished = Observable.TimerFrame(3, FrameCountType.Update).Subscribe(_ =>
            {
                Animator.enabled = true;
                Animator.SetBool("searchtarget", true);
            });
        }
        
        public void LockTarget(AimZone aimZone, Transform remoteSight)
        {
            _moveFinished.Dispose();
            _lockDisposable.Clear();
            
            // The flag is cleared while the Animator is still enabled, the Animator is disabled
            // one frame later, and the zone is applied one frame after that, so the Animator gets
            // an update without the search flag before it stops.
            Animator.SetBool("searchtarget", false);
            
            Observable.TimerFrame(1, FrameCountType.Update).Subscribe(_ =>
                                                                      {
                                                                          Animator.enabled = false;
                                                                          Observable.TimerFrame(1,
                                                                               FrameCountType.Update).Subscribe(_t =>
                                                                          {
                                                                              // Potential zone locks only the inner sight to the
                                                                              // remote transform and keeps the outer one in search
                                                                              // status; damage zone locks both; any other zone
                                                                              // changes neither sight after the Animator is
                                                                              // disabled.
                                                                              if (aimZone ==
                                                                                  AimZone.PotentialAimZone)
                                                                              {
                                                                                  InnerSight
                                                                                     .LockTargetInPotentialZone(
                                                                                          remoteSight);
                                                                                  OuterSight
                                                        .SetSearchTargetStatus(SearchTargetPotision);
                                                                              }

                                                                              if (aimZone == AimZone.DamageZone)
                                                                              {
                                                                                  InnerSight
                                                                                     .LockTargetInDamageZone(
                                                                                          remoteSight);
                                                                                  OuterSight
                                                                                     .LockTargetInDamageZone(
                                                                                          remoteSight);
                                                                              }
                                                                          }).AddTo(_lockDisposable);
                                                                      }).AddTo(_lockDisposable);
        }

        public void Reset()
        {
            // Cancels pending timers so no delayed search or lock step runs after the reset.
            _moveFinished.Dispose();
            _lockDisposable.Clear();
            InnerSight.Reset();
            OuterSight.Reset();
        }

        public bool Visible
        {
            // Toggles the whole GameObject, whereas the sights' Visible only changes alpha.
            set { gameObject.SetActive(value); }
        }

        public void Destroy()
        {
            // The sights release their own subscriptions first, then every timer and Configure
            // subscription of this handler is cleared.
            InnerSight.Destroy();
            OuterSight.Destroy();

            _moveFinished.Dispose();
            _lockDisposable.Clear();
            _disposables.Clear();
        }
    } //end ComplexCrosshairHandler
}
