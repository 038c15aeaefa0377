/*
 * Runs the kill-enemy step. Show points the tip arrow at a fixed position, enables HUD visibility
 * calculation for the first remote hero and listens for the local room actor killing someone.
 * Update polls the local hero's distance to the arrow and, once close, makes that enemy's HUD
 * visible. The first kill shows the successor, destroys the remote mediator at index 0 and
 * unsubscribes.
 */
using Ninject;
using SlimMathExtensions;
using Tutorial.Menu;
using UnityClient;
using UnityClient.Common;
using UnityClient.GameMatch;
using UnityClient.GameMatch.Loot;
using UnityClient.Heroes.Models;
using UnityEngine;
using QuaneRel.Client;
using ExitGames.Client.Photon.LoadBalancing;

namespace Tutorial.Match
{
    public class KillEnemyHandler : TutorialHandler, IUpdatable
    {
        private readonly INetworkManager _networkManager;
        private readonly Vector3 _arrowPosition;
        private Hero _localHero;
        private QuaneRelRoomActor _me;

        public KillEnemyHandler(INetworkManager networkManager, Vector3 arrowPosition)
        {
            _networkManager = networkManager;
            _arrowPosition = arrowPosition;
        }

        public void SetLocalHero(Hero localHero)
        {
            _localHero = localHero;
        }

        [Inject]
        public LootManager LootManager { get; set; }

        [Inject]
        public TutorialContext TutorialContext { get; set; }

        [Inject]
        public TipArrow Arrow { get; set; }

        [Inject]
        public MatchManager MatchManager { get; set; }

        public override void Show()
        {
            _enabled = true;
            Arrow.Show(_arrowPosition, false);

            var room = (Room)_networkManager.Client.GameService.CurrentGame;
            // Actor number 1 is treated as the local player here.
            _me = room.GetPlayer(1) as QuaneRelRoomActor;

            MatchManager.RemoteMediators[0].HeroHudController.CalcVisibility = true;

            _me.OnKilledSomeone += me_OnKilledSomeone;

            TutorialContext.ShowKillEnemyTip();
            LootManager.Dispose();
        }

        private void me_OnKilledSomeone(QuaneRelRoomActor sender, QuaneRelRoomActor.KilledSomeoneEventArgs args)
        {
            if (Successor != null)
                Successor.Show();

            MatchManager.RemoteMediators[0].Destroy();

            // Unsubscribing inside the handler keeps later kills from showing the successor again.
            _me.OnKilledSomeone -= me_OnKilledSomeone;
        }

        private bool _enabled;

        public void Update()
        {
            if (!_enabled)
                return;

            float dist = (_localHero.Position - _arrowPosition).sqrMagnitude;

            // 16 is a squared distance, so the enemy HUD appears once the hero is within 4 units
            // of the arrow.
            if (dist < 16)
            {
                _enabled = false;
                MatchManager.RemoteMediators[0].HeroHudController.Visible = true;
            }
        }
    }
}
