using Ninject;
using QuaneRel.InGame;
using UnityClient.GameMatch;
using UnityClient.Messaging;
using UnityEngine;

namespace Tutorial.Match
{
    /// <summary>
    /// Phase 1 of the tutorial, a script of the match scene: when the tutorial match
    /// (GameMode.Tutorial) starts it chains the match steps (welcome, movement, approach the
    /// totem), shows the first and runs the steps that watch the hero each frame.
    /// </summary>
    public class MatchTutorialStarter : MonoBehaviour, IHandleMessage<BattleStartMessage>
    {
        private WelcomeHandler _welcome;
        private MovementHandler _movement;
        private ApproachTotemHandler _approachTotem;

        private void Awake()
        {
            MessageBus.Global.Subscribe<BattleStartMessage>(this);
        }

        public void Handle(object sender, BattleStartMessage message)
        {
            if (NetworkManager.Instance.Client.GameService.CurrentGame.GameType != GameMode.Tutorial)
            {
                return;
            }

            var kernel = MenuViewModel.Instance.Kernel;
            var hero = kernel.Get<MatchManager>().LocalMediator.Hero;
            _welcome = kernel.Get<WelcomeHandler>();
            _movement = kernel.Get<MovementHandler>();
            _approachTotem = kernel.Get<ApproachTotemHandler>();
            _movement.Configure(MainEntryPoint.Instance.Joystick);
            _movement.SetLocalHero(hero);
            _approachTotem.SetLocalHero(hero);
            _welcome.Successor = _movement;
            _movement.Successor = _approachTotem;
            _welcome.Show();
        }

        private void Update()
        {
            if (_welcome == null)
            {
                return;
            }

            _welcome.Update();
            _movement.Update();
            _approachTotem.Update();
        }

        private void OnDestroy()
        {
            MessageBus.Global.Unsubscribe<BattleStartMessage>(this);
        }
    }
}
