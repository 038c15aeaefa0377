/*
 * Drives the on-screen info billboard (nickname, HP bar, flag icons, crown and alert marks) for
 * one remote hero. The constructor parents the billboard under a shared scene root and caches the
 * main camera. Configure binds it to a hero and an anchor and leaves it hidden. HandleHeroRespawn
 * starts a per-frame loop that decides visibility and then projects the anchor to the screen, and
 * HandleHeroDead stops that loop. All visibility changes go through the Visible setter, which does
 * nothing while CalcVisibility is false.
 */
using System;
using Ninject;
using UnityClient.Heroes.Models;
using UnityClient.MeleeSystem;
using UnityEngine;
using Uniject;
using Uniject.Impl;
using UniRx;
using UniRx.Triggers;
using Color = UnityEngine.Color;
using Logger = SimpleLogger.Logger;
using Random = UnityEngine.Random;

namespace QuaneRel.Heroes.Controllers
{
    public class RemoteHeroHudController : TestableComponent
    {
        private readonly Color32 COLOR_BLUE_FLAG = new Color32(128, 198, 255, 255);
        private readonly Color32 COLOR_RED_FLAG = new Color32(255, 130, 130, 255);
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private readonly Transform _transform;
        private readonly AnchorsBillboardContainer _container;
        private Vector3 _tempToTarget;
        private Hero _hero;

        /// <summary>
        /// Gates the per-frame work started by HandleHeroRespawn; while false, the subscription
        /// stays alive but neither visibility nor position is recomputed.
        /// </summary>
        public bool UpdateEnabled { get; set; }

        /// <summary>
        /// Head offset, rotated by each hero's own rotation, is added to both ends of the
        /// line-of-sight test in UpdateVisibility.
        /// </summary>
        private Vector3 HeadPos = new Vector3(0f, 0.5f, 0f);

        private IDisposable _updateDisposable = Disposable.Empty;

        public bool Visible
        {
            get { return _visible; }
            set
            {
                // While CalcVisibility is false every write is ignored, so both the container
                // state and the cached _visible flag stay as they were.
                if (!CalcVisibility)
                    return;
                _container.SetActive(value);
                _visible = value;
            }
        }

        public bool CalcVisibility { get; set; }
        public bool Crown
        {
            set
            {
                _container.ResetCrownStatus();
                if (_container.Crown != null)
                {
                    _container.Crown.SetActive(value);
                }
                _container.ResetCrownStatus();
                Logger.Log<RemoteHeroHudController>("Crown -> Player " + _hero.PlayerName + ", king = " + value, false);    
            } 
        }

        public ITransform LocalHeroTransform { get; set; }

        public Transform CrosshairSight { get { return _container.Sight; } }

        private ITransform _anchorTr;
        private Transform _cameraCashedTransform;
        private float _prevHP;
        /// <summary>
        /// Starts at MAX_HP and is replaced by the hero's InitialHP on each respawn; it is the
        /// divisor for the HP bar fill.
        /// </summary>
        private float _maxHp = MAX_HP;

        public RemoteHeroHudController([Resource("BillboardAnchors")] TestableGameObject obj) : base(obj)
        {
            var unityObj = (UnityGameObject) obj;
            _container = unityObj.obj.GetComponent<AnchorsBillboardContainer>();
            _transform = unityObj.obj.transform;
            // Every billboard goes under the one shared root, and its local scale is kept at one.
            _transform.parent = BillboardAnchorsRoot;
            _transform.localScale = Vector3.one;
            _cameraCashedTransform = Camera.main.transform;
            CalcVisibility = true;
        }

        private static Transform _billboardAnchorsRoot;
        private static Transform BillboardAnchorsRoot
        {
            get
            {
                // Unity's overloaded null check also treats a destroyed Transform as null, so the
                // root is looked up by name again once it is gone; otherwise all instances reuse
                // the static cache.
                if (_billboardAnchorsRoot == null)
                {
                    _billboardAnchorsRoot = UnityEngine.GameObject.Find("BillboardAnchorsRoot").transform;
                }
                return _billboardAnchorsRoot;
            }
        } 

        /// <summary>
        /// Must run before any Handle method or the update loop, because all of them read _hero and
        /// _anchorTr. Flags and crown start off, and the billboard appears only when the update
        /// loop decides to show it.
        /// </summary>
        public void Configure(Hero hero, ITransform anchorTr)
        {
            _hero = hero;
            _anchorTr = anchorTr;

            _hero.CanBeTargeted.Subscribe(hero_ChangeCanBeTargeted).AddTo(_disposables);

            _container.Nickname.text = hero.PlayerName;
            CalcVisibility = true;

            _container.Hp.color = !_hero.Friendly ? Color.red : Color.green;

            Logger.Log<RemoteHeroHudController>("SetHero -> Player " + _hero.PlayerName, false);

            _container.BlueFlag.SetActive(false);
            _container.RedFlag.SetActive(false);
            _container.Crown.SetActive(false);


            _container.SetActive(false);
        }

        public void HandleHeroRespawn()
        {
            // _updateDisposable is null only after Destroy, so a respawn after destruction starts
            // no loop.
            if (_updateDisposable == null)
                return;
            Logger.Log<RemoteHeroHudController>("HandleHeroRespawn -> Player " + _hero.PlayerName, false);

            // Resetting both to InitialHP makes the next HP change use the new maximum for the
            // fill, and that first change does not count as a hit.
            _maxHp = _prevHP = _hero.InitialHP;
            _container.Hp.fillAmount = 1;
            _updateDisposable = Observable.EveryUpdate()
                .Where(v => UpdateEnabled)
                .Subscribe(_ => { InternalUpdate(); });
            CalcVisibility = true;
        }

        public void HandleHeroDead()
        {
            Logger.Log<RemoteHeroHudController>("HandleHeroDead -> Player " + _hero.PlayerName, false);

            _updateDisposable.Dispose();
            _container.StopIncomingDamageAnimation();
            _container.CrownAnimator.SetBool("in", false);
            _crownPulseTimer.Dispose();
            _container.SetExclamationStatus(false);
            _prevHP = _hero.InitialHP;
            Visible = false;
        }

        public void HandleHeroChangeHp(int newHP)
        {
            // Fill is newHP divided by the maximum: with a maximum of 200, 50 HP gives 0.25, and 0
            // HP is held at 0.05 so a sliver stays visible.
            _container.Hp.fillAmount = Mathf.Clamp(newHP / _maxHp, 0.05f, _maxHp);
            Logger.Log<RemoteHeroHudController>("HandleHeroChangeHp ->  nexHP = " + newHP +", _prevHP = "+ _prevHP + ", player " + _hero.PlayerName, false);

            // Only a friendly hero losing HP from a positive value raises the alert; a heal, or a
            // change made while the previous HP was 0, does not.
            if (_hero.Friendly && _prevHP > 0 && _prevHP > newHP)
            {
                _container.ResetCrownStatus();
                _container.SetExclamationStatus(true);
                _container.CrownAnimator.SetBool("in", true);
                // The previous timer is disposed first, so each new hit restarts the full 10
                // seconds and timers do not stack.
                _crownPulseTimer.Dispose();
                _crownPulseTimer = Observable.Timer(TimeSpan.FromSeconds(10))
                           .Subscribe(_ =>
                           {
                               _container.CrownAnimator.SetBool("in", false);
                               _container.ResetCrownStatus();
                               _container.SetExclamationStatus(false);
                               _crownPulseTimer.Dispose();
                           });
            }
            _prevHP = newHP;
        }

        private IDisposable _crownPulseTimer = Disposable.Empty;

        public void HandlePickUpFlag(byte flagTeam)
        {
            // Team 1 shows the blue flag; any other value shows the red one.
            _container.BlueFlag.SetActive(flagTeam == 1);
            _container.RedFlag.SetActive(flagTeam != 1);
        }

        public void HandleDropDeliveredFlag()
        {
            _container.BlueFlag.SetActive(false);
            _container.RedFlag.SetActive(false);
        }

        private bool _visible = true;
        public void Destroy()
        {
            // Clear disposes the hero subscription; setting _updateDisposable to null afterwards
            // is what makes HandleHeroRespawn do nothing from then on.
            _disposables.Clear();
            if (_updateDisposable != null)
                _updateDisposable.Dispose();
            _updateDisposable = null;
            _crownPulseTimer.Dispose();
            if (Obj != null)
            {
                Obj.Destroy();
            }
        }

        private void InternalUpdate()
        {
            // Visibility is decided first, so the screen projection runs only for a billboard that
            // is shown.
            UpdateVisibility();

            if (!Visible)
                return;

            UpdatePosition();
        }

        private void UpdatePosition()
        {
            if (_transform == null)
                return;
            // WorldToScreenPoint yields pixel x and y with camera depth in z, so the billboard
            // tracks the anchor on screen.
            _transform.position = UnityEngine.Camera.main.WorldToScreenPoint(_anchorTr.Position);
        }

        /// <summary>
        /// This is compared against a squared distance, so 250 is about 15.8 units.
        /// </summary>
        private const int SQR_DISTANCE_TO_SHOW = 250;
        private void UpdateVisibility()
        {
            // Dead or untargetable heroes are left as they are here; HandleHeroDead and
            // hero_ChangeCanBeTargeted do the hiding in those cases.
            if (!CalcVisibility || _hero.IsDead.Value || !_hero.CanBeTargeted.Value)
            {
                return;
            }
            _tempToTarget = _anchorTr.Position - _cameraCashedTransform.position;
            // Only the sign is used: a positive dot product means the anchor is in front of the
            // camera.
            float cos = Vector3.Dot(_cameraCashedTransform.forward, _tempToTarget);
            if (cos > 0)
            {
                // Flag carriers and kings in front of the camera are always shown, with no wall or
                // distance check.
                if (!_hero.FlagHandler.HeroCarryFlag && !_hero.King.Value)
                {
                    // An enemy is hidden when the head-to-head line to the local hero hits layer
                    // 22; friends skip this test.
                    if (!_hero.Friendly &&
                        UnityEngine.Physics.Linecast(_hero.Position + _hero.Transform.Rotation*HeadPos,
                            LocalHeroTransform.Position + LocalHeroTransform.Rotation*HeadPos,
                            1 << 22))
                    {
                        Visible = false;
                    }
                    else
                    {
                        var sqrMagnitude = (_anchorTr.Position - _cameraCashedTransform.position).sqrMagnitude;

                        // Distance can only show the billboard: once it is visible, moving past
                        // 15.8 units does not hide it.
                        if (!Visible && sqrMagnitude < SQR_DISTANCE_TO_SHOW)
                            Visible = true;
                    }
                }
                else
                {
                    Visible = true;
                }
            }
            else
            {
                Visible = false;
            }
        }

        private const byte HIDE = 0;
        private const byte VISIBLE = 1;

        private const int MAX_HP = 1000;

        private void hero_ChangeCanBeTargeted(bool canBeTargeted)
        {
            // Becoming targetable again shows the billboard only if the hero is alive.
            if (!canBeTargeted)
                Visible = false;
            else if (!_hero.IsDead.Value)
                Visible = true;
        }
    }
}
