/*
 * Runs the reward counters on the score screen in two passes. The first pass counts the match
 * reward without the share earned for the finishing place; the second adds that share on top. Init
 * hides all elements, splits each total into a base part and a place part, and chains the counters
 * through successors: user XP, the XP progress mover, coins, crystals, potions. When potions
 * finish, OnPotionsFinished rebuilds the chain starting from the place counter and counts each
 * value on from its base to its full total. The end of crystals in that pass schedules Finish,
 * which starts this handler's own successor. Update must be called every frame to advance the
 * counters.
 */
#region using directives

using QuaneRel.Common.GameBalance;
using QuaneRel.UI.Menu.Leagues;
using Ninject;
using SimpleLogger;
using UI.Menu.Score.Successors;
using UniRx;
using UnityClient;
using UnityClient.Common;
using UnityEngine;

#endregion

namespace UI.Menu.Score.Handlers
{
    public class UserRewardHandler : IUpdatable, ISuccessor
    {
        private readonly INetworkManager _networkManager;
        private readonly MatchBalance _matchBalance;
        private readonly PlayerBalance _playerBalance;
        private int _coinsRewardForPlace;
        private int _crystalRewardForPlace;
        private int _userXpRewardForPlace;

        public UserRewardHandler( INetworkManager networkManager )
        {
            _networkManager = networkManager;
            _matchBalance = _networkManager.Client.StaticData.GameBalance.Match;
            _playerBalance = _networkManager.Client.StaticData.GameBalance.Player;
        }

        public QuaneRel.MatchResults MatchResults { private get; set; }
        public ScoreContext Score { private get; set; }
        public int GainedUserXp { private get; set; }

        [Inject]
        public RewardElement UserXp { get; set; }

        [Inject]
        public RewardElement Coins { get; set; }

        [Inject]
        public RewardElement Crystals { get; set; }

        [Inject]
        public RewardElement Potions { get; set; }

        [Inject]
        public RewardElement Place { get; set; }

        [Inject]
        public UserXpProgressMover UserXpProgressMover { get; set; }

        [Inject]
        public ScoreFiber Fiber { get; set; }

        public void Init()
        {
            UserXp.Visible = false;
            Coins.Visible = false;
            Crystals.Visible = false;
            Potions.Visible = false;
            Place.Visible = false;

            int place = MatchResults.MyStats.Place;
            // A place of zero or below earns no place share, so the first pass shows the full
            // totals. For example, 150 coins gained with 50 of them for place counts 0 to 100 now
            // and 100 to 150 later.
            _coinsRewardForPlace = place > 0 ? MatchResults.Reward.Coins : 0;
            _crystalRewardForPlace = place > 0 ? MatchResults.Reward.Gold : 0;
            _userXpRewardForPlace = place > 0 ? MatchResults.Reward.PlayerXP : 0;

            Logger.Log("UserXP = " + GainedUserXp + ", place = " + place + ", Xp for place = " +
                       _userXpRewardForPlace + ", Coin for place = " + _coinsRewardForPlace +
                       ", Crystals for place = " + _crystalRewardForPlace);

            // Each first-pass counter subtracts its place share so it stops at the base amount.
            // Potions have no place share and count their full total.
            UserXp.Configure(0, GainedUserXp - _userXpRewardForPlace);
            Coins.Configure(0, MatchResults.CoinsGained - _coinsRewardForPlace);
            Crystals.Configure(0, MatchResults.GoldGained - _crystalRewardForPlace);
            Potions.Configure(0, MatchResults.PotionsGained, OnPotionsFinished);

            // Potions is the last link in this chain; its end is reported through
            // OnPotionsFinished rather than through a successor.
            UserXp.Counter.Successor = UserXpProgressMover;
            UserXpProgressMover.Successor = Coins.Counter;
            Coins.Counter.Successor = Crystals.Counter;
            Crystals.Counter.Successor = Potions.Counter;
        }

        public void Start()
        {
            Logger.Log();
            UserXp.StartCounter();
        }

        private void OnPotionsFinished()
        {
            int place = MatchResults.MyStats.Place;
            Place.Configure(0, place, null, true);
            // Every link is reassigned, because the second pass starts from Place and must stop at
            // Crystals instead of running on into Potions again.
            Place.Counter.Successor = UserXp.Counter;
            UserXp.Counter.Successor = UserXpProgressMover;
            UserXpProgressMover.Successor = Coins.Counter;
            Coins.Counter.Successor = Crystals.Counter;
            Crystals.Counter.Successor = null;

            Logger.Log("coinsRewardForPlace = " + _coinsRewardForPlace + ", crystalRewardForPlace = " +
                       _crystalRewardForPlace + ", userXpRewardForPlace = " + _userXpRewardForPlace);

            if (_coinsRewardForPlace > 0)
            {
                Coins.Configure(MatchResults.CoinsGained - _coinsRewardForPlace, MatchResults.CoinsGained);
            }
            else
            {
                // With no place share, the start and the end are both the full total, so this
                // counter does not move in the second pass.
                Coins.Configure(MatchResults.CoinsGained, MatchResults.CoinsGained, null, true);
            }

            if (_crystalRewardForPlace > 0)
            {
                Crystals.Configure(MatchResults.GoldGained - _crystalRewardForPlace, MatchResults.GoldGained);
            }
            else
            {
                Crystals.Configure(MatchResults.GoldGained, MatchResults.GoldGained, null, true);
            }

            // Finish hangs on Crystals, so the successor starts once at the end of the sequence.
            if (_userXpRewardForPlace > 0)
            {
                UserXp.Configure(GainedUserXp - _userXpRewardForPlace, GainedUserXp);
                Crystals.SetCountFinishedAction(Finish);
                Debug.Log("Crystals.SetCountFinishedAction (Finish)");
            }
            else 
			{
                UserXp.Configure(GainedUserXp, GainedUserXp, null, true);
                Crystals.SetCountFinishedAction(Finish);
			}

            Place.StartCounter();
        }

        public ISuccessor Successor { get; set; }

        private void Finish()
        {
            // Waits 500 on the score fiber before starting the successor; if no successor is set,
            // the sequence simply ends.
            Fiber.Schedule(() =>
                           {
                               if (Successor != null)
                               {
                                   Successor.Start();
                               }
                           }, 500);
        }

        public void Update()
        {
            UserXp.Counter.Update();
            UserXpProgressMover.Update();
            Coins.Counter.Update();
            Crystals.Counter.Update();
            Potions.Counter.Update();

            Place.Counter.Update();
        }
    }
}
