/*
 * Represents a remote team's nexus as a hero. The constructor ties the hero model, view, billboard
 * anchor and under-sight marker to one transform, puts the object on the "Remote player" layer and
 * names it after the team. Initialize links the room actor to the hero, subscribes to actor
 * respawn, destroy and hit-point events and to the hero's aim zone, and starts everything hidden.
 * A respawn shows the nexus again and a destroy hides it and kills the hero and view. Destroy
 * detaches these subscriptions.
 */
using System.Collections;
using ExitGames.Client.Photon.LoadBalancing;
using QuaneRel.Client;
using QuaneRel.Shared;
using SlimMathExtensions;
using SimpleLogger;
using UnityClient.Heroes.Models;
using UnityClient.MeleeSystem;
using UnityClient.Unsorted;
using UnityEngine;
using Uniject;
using Uniject.Impl;
using UniRx;
using IUnityTransform = Uniject.ITransform;

namespace UnityClient.Heroes.Controllers
{
    public class RemoteNexusController : TestableComponent, IRemoteHeroController
    {
        private readonly Hero _hero;
        private readonly INexusView _view;
        protected IUnityTransform _transform;
        protected QuaneRelRoomActor _actor;
        protected IRemoteHeroInfoBillboard _infoBillboard;
        protected UnityGameObject _underSight;
        /// <summary>
        /// Starts as Disposable.Empty, so Destroy can dispose it even if Initialize never ran.
        /// </summary>
        private System.IDisposable _underSightSubscription = Disposable.Empty;

        public RemoteNexusController(TestableGameObject obj,
                                   QuaneRelRoomActor actor,
                                   INexusView view,
                                   IUnityTransform transform,
                                   Hero hero,
                                   IRemoteHeroInfoBillboard infoBillboard,
                                   [Resource("GameEntities/UnderSight")] TestableGameObject underSight,
                                   [Resource("AnchorBillboardPoint")] TestableGameObject anchorBullboardPoint,
                                   bool friendly)
            : base(obj)
        {
            // Logs at error level whether each dependency is non-null, as true/false flags in one
            // message.
            UnityEngine.Debug.LogError(string.Format("obj = {0},\nactor = {1},\nview = {2},\ntransform = {3},\nhero = {4},\ninfoBilboard ={5},\nanchorPoint = {6},\nAnchorPointTransform = {7}\nfriendly = {8}",
                obj != null, actor != null, view != null, transform != null, hero != null, infoBillboard != null, anchorBullboardPoint != null, anchorBullboardPoint.transform != null, friendly));
            _hero = hero;
            _view = view;
            _transform = transform;
            _infoBillboard = infoBillboard;
            _hero.Friendly = friendly;
            _actor = actor;
            _hero.Transform = _transform;
            _view.SetTransform(_transform);
            _view.SetHero(_hero);

            // Hero, view, anchor and under-sight marker all share _transform, so they move
            // together.
            anchorBullboardPoint.transform.Parent = _transform;

            obj.layer = LayerMask.NameToLayer("Remote player");
            // With TeamId 2 this gives "2team Nexus".
            obj.name = _actor.TeamId + "team Nexus";

            _infoBillboard.SetAnchorPoint(anchorBullboardPoint.transform);
            // The under-sight marker is parented and hidden here; hero_OnUnderSight turns it on
            // later.
            _underSight = underSight as UnityGameObject;
            _underSight.transform.Parent = _transform;
            _underSight.active = false;
            // Billboard visibility is not computed until OnRespawned switches it on.
            _infoBillboard.CalcVisibility = false;
        }

        #region Properties

        public Hero Hero { get { return _hero; } }

        public IHeroView View { get { return _view; } }

        public IRemoteHeroInfoBillboard InfoBillboard { get { return _infoBillboard; } }

        #endregion

        #region Implementation of IRemoteHeroController

        public void Initialize()
        {
            Logger.Log();

            // Tags the room actor with this hero model.
            _actor.Tag = _hero;

            _hero.CharacterClassId = _actor.Info.Character.ClassId;

            // These handlers stay attached until Destroy removes them.
            _actor.OnRespawned += OnRespawned;
            _actor.OnDestroyed += OnDestroyed;
            _actor.OnHitPointsChanged += actor_OnHitPointsChanged;
            _underSightSubscription = _hero.UnderSightAimZone.Subscribe(hero_OnUnderSight);

            _infoBillboard.SetHero(_hero);
            // The nexus starts hidden; only OnRespawned shows the view and billboard.
            _infoBillboard.Visible = false;
            _view.Visible = false;
        }

        private void actor_OnHitPointsChanged(object sender, HitPointChangedArgs e)
        {
            Logger.Log(e.NewValue.ToString(), false);
            // The actor's new hit-point value is written straight into the hero's reactive Hp.
            _hero.Hp.Value = e.NewValue;
        }

        private IEnumerator HandleDamage(IAttacker attacker, int damage)
        {
            yield return new WaitForSeconds(0.25f);
            _hero.HandleDamage(attacker, damage, 0f, -1);
        }

        private void OnDestroyed()
        {
            Logger.Log();
            // Hides the billboard and view before the hero and view run their death handling.
            _infoBillboard.CalcVisibility = false;
            _infoBillboard.Visible = false;
            _view.Visible = false;
            _hero.Die();
            _view.Die();
        }

        private void OnRespawned(QuaneRelRoomActor.RespawnedEventArgs e)
        {
            Logger.Log("Respawn at point" + e.Transform, false);

            // Order on respawn: reset HP, move the view to the spawn position, respawn the hero,
            // then show everything.
            _hero.SetInitialHp(e.HitPoints);
            _view.Respawn(e.Transform.Position.ToUnityVector3());
            _hero.Respawn(e.Transform);
            _infoBillboard.CalcVisibility = true;
            _infoBillboard.Visible = true;
            _view.Visible = true;
        }

        private void hero_OnUnderSight(AimZone aimZone)
        {
            // The marker is shown for any aim zone other than None and hidden for None.
            _underSight.active = (aimZone != AimZone.None);
        }

        public void DestroyAimManagers()
        {
        }

        /// <summary>
        /// Only unsubscribes from actor and hero events; the game objects are left in place.
        /// </summary>
        public void Destroy()
        {
            _actor.OnRespawned -= OnRespawned;
            _actor.OnDestroyed -= OnDestroyed;
            _actor.OnHitPointsChanged -= actor_OnHitPointsChanged;
            _underSightSubscription.Dispose();
        }

        public void SetLocalHero(Hero localHero)
        {
        }

        public void ApplyIngameSettings()
        {
        }

        #endregion
    }
}
