/*
 * Drives the final tutorial step in a match. Show reveals the XP pickup marker and tip and starts
 * watching client connection state, while Update polls every frame. When the local hero reaches
 * the marker, it hands off to the successor, shows the completion tip, hides the common HUD
 * elements and, one second later, leaves the match. A second phase then waits until the client has
 * reported ConnectedToMaster and match results exist. It then schedules Finish two seconds later,
 * which tears down remote mediators, starts loading the main level, marks phase 1 completed and
 * finishes the match.
 */
using Match.TextCallbacks.Loot;
using Ninject;
using Tutorial.Menu;
using UI.Match.Hud;
using UnityClient;
using UnityClient.Common;
using UnityClient.GameMatch;
using UnityClient.GameMatch.Finisher;
using QuaneRel.Client;
using UnityClient.Heroes.Models;
using UnityEngine;

namespace Tutorial.Match
{
    public class CollectXpHandler : TutorialHandler
    {
        private readonly INetworkManager _networkManager;
        private Hero _localHero;

        public CollectXpHandler(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        /// <summary>
        /// Must be called before Show, because Update reads this hero's position as soon as the
        /// handler is enabled.
        /// </summary>
        public void SetLocalHero(Hero localHero)
        {
            _localHero = localHero;
        }

        [Inject]
        public TutorialDataHandler TutorialDataHandler { get; set; }

        [Inject]
        public TutorialContext TutorialContext { get; set; }

        [Inject]
        public HudContext Hud { get; set; }

        [Inject]
        public MatchManager MatchManager { get; set; }

        [Inject]
        public ExecutionFiber Fiber { get; set; }

        [Inject]
        public LootPickupCallback LootPickupCallback { get; set; }

        [Inject]
        public IMatchFinisher MatchFinisher { get; set; }

        private bool _enabled;

        public override void Show()
        {
            XpView.Instance.Show();

            TutorialContext.ShowCollectExperiencePointTip();
            // Gates the proximity check in Update; it is cleared on pickup so the pickup branch
            // runs once.
            _enabled = true;

            // The matching removal is in Dispose.
            _networkManager.Client.OnStateChangedHandler += Client_OnStateChangedHandler;
        }

        /// <summary>
        /// Set when the client reports ConnectedToMaster after leaving the match; together with
        /// _waitFinish it gates scheduling Finish.
        /// </summary>
        private bool _connectedToMaster;
        private bool _waitFinish;

        private void Client_OnStateChangedHandler(object sender, ValueChangedEventArgs<ClientState> e)
        {
            if (e.Value == ClientState.ConnectedToMaster)
                _connectedToMaster = true;
        }

        private void Finish()
        {
            foreach (var mediator in MatchManager.RemoteMediators.Values)
                mediator.Destroy();

            LoadingManager.singleton.Show(0f, Language.Get("LOADING_INFO_LEAVING_MATCH", "localization"));
            LevelLoader.LevelForLoad = "main";

            // Entries are destroyed above and then cleared, so no destroyed mediator is left in
            // the dictionary.
            MatchManager.RemoteMediators.Clear();

            TutorialDataHandler.IsPhase1Completed = PhaseResult.Completed;
            TutorialDataHandler.FuseRegisterTutorialStep(1);

            MatchFinisher.FinishMatch();
        }

        public void Update()
        {
            // This check runs before the _enabled test so the finish wait keeps polling after the
            // pickup step has disabled itself.
            if (_waitFinish && _connectedToMaster)
            {
                if (EntitiesRepository.Instance.MatchResults != null)
                {
                    Fiber.Schedule(Finish, 2000f);

                    // Cleared right after scheduling so Finish is queued only once even though
                    // Update keeps being called.
                    _waitFinish = false;
                }
            }

            if (!_enabled)
                return;

            // Squared distance avoids a square root; the 0.1 threshold means roughly 0.32 units of
            // real distance.
            float dist = (_localHero.Position -
                       XpView.Instance.Position).sqrMagnitude;

            if (dist < 0.1f)
            {
                _enabled = false;
                XpView.Instance.Hide();

                if (Successor != null)
                    Successor.Show();

                TutorialContext.ShowTutorialCompleted();
                LootPickupCallback.ShowTutorialXp();

                Hud.CommonElementsVisible = false;

                // _waitFinish is raised only after LeaveMatch, so the finish check above cannot
                // start before the match has been left.
                Fiber.Schedule(() =>
                   {
                       MatchFinisher.LeaveMatch();
                       _waitFinish = true;
                   }, 1000f);
            }
        }

        public override void Dispose()
        {
            _networkManager.Client.OnStateChangedHandler -= Client_OnStateChangedHandler;
        }
    }
}
