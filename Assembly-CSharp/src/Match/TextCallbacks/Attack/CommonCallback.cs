using System.Linq;
using QuaneRel.Client;
using UI.Match.Hud.Handlers;
using UniRx;
using UnityClient.GameMatch;
using UnityClient.Heroes.Models;

namespace Match.TextCallbacks.Attack
{
    /// <summary>
    /// Kill notices of a match: the kill feed for every kill, and the first blood, revenge, one
    /// shot, double, triple, own kill and assist notices of the local hero.
    /// </summary>
    public class CommonCallback
    {
        private const string IN_TRIGGER = "in";

        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private MatchManager _matchManager;

        /// <summary>
        /// Runs once the heroes of the match exist.
        /// </summary>
        public void Configure(MatchManager matchManager, CaptureTheFlagHandler captureTheFlagHandler, ProtectTheKingHandler protectTheKingHandler)
        {
            _disposables.Clear();
            _matchManager = matchManager;

            foreach (var hero in _matchManager.Heroes.Values.ToList())
            {
                var killer = hero;
                killer.AttackHandler.KillSomeone
                    .Subscribe(args => ShowKillFeed(killer, args))
                    .AddTo(_disposables);
            }

            var localHero = _matchManager.LocalMediator.Hero;
            localHero.AttackHandler.KillSomeone.Subscribe(LocalHero_OnKillSomeone).AddTo(_disposables);
            localHero.AttackHandler.AssistKill.Subscribe(_ => CallbackTransformContainer.Instance.AssistKill.SetTrigger(IN_TRIGGER)).AddTo(_disposables);
        }

        private void ShowKillFeed(Hero killer, QuaneRelRoomActor.KilledSomeoneEventArgs args)
        {
            var dead = _matchManager.GetHeroByActorId(args.Someone.ID);
            if (dead != null && CallbackTransformContainer.Instance.KillCallbackContainer != null)
            {
                CallbackTransformContainer.Instance.KillCallbackContainer.Load(killer, dead);
            }
        }

        /// <summary>
        /// One notice per kill, the rarest first: first blood, revenge, one shot, a series of three
        /// or more, of two, then a plain kill.
        /// </summary>
        private void LocalHero_OnKillSomeone(QuaneRelRoomActor.KilledSomeoneEventArgs args)
        {
            var data = args.Data;
            if (data.IsFirstBlood)
            {
                CallbackTransformContainer.Instance.FirstBlood.SetTrigger(IN_TRIGGER);
            }
            else if (data.IsRevengeKill)
            {
                CallbackTransformContainer.Instance.Revenge.SetTrigger(IN_TRIGGER);
            }
            else if (data.IsOneShot)
            {
                CallbackTransformContainer.Instance.OneShot.SetTrigger(IN_TRIGGER);
            }
            else if (data.SerialKill >= 3)
            {
                CallbackTransformContainer.Instance.TripleKill.SetTrigger(IN_TRIGGER);
            }
            else if (data.SerialKill == 2)
            {
                CallbackTransformContainer.Instance.DoubleKill.SetTrigger(IN_TRIGGER);
            }
            else
            {
                CallbackTransformContainer.Instance.MyKill.SetTrigger(IN_TRIGGER);
            }
        }

        public void Destroy()
        {
            _disposables.Clear();
        }
    }
}
