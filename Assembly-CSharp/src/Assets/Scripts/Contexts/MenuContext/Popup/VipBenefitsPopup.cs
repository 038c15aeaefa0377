/*
 * Shows the VIP rank and counts the displayed balance up from a given start to the user's current
 * VIP balance. ShowAnimated sets the rank and the starting balance, then runs a timer of
 * CountSteps ticks, each moving Balance a step closer to the target. The timer is held in
 * _countDisposable, so a new animation, ClosePopup or Dispose stops the previous one. The popup
 * itself is shown by adding it to the injected PopupQueue.
 */
using System;
using EZData;
using Ninject;
using UniRx;
using UnityClient;

namespace Assets.Scripts.Contexts.MenuContext.Popup
{
    /// <summary>
    /// Shows the player's VIP rank and points, counting the points up from the balance before
    /// the last gain.
    /// </summary>
    public class VipBenefitsPopup : Context, IQueablePopup, IDisposable
    {
        /// <summary>
        /// Number of timer ticks; at 1/20 s per tick the count takes one second.
        /// </summary>
        private const int CountSteps = 20;

        private readonly INetworkManager _networkManager;
        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
        private readonly Property<int> _privateBalanceProperty = new Property<int>();
        private readonly Property<int> _privateRankProperty = new Property<int>();
        /// <summary>
        /// Starts as an empty disposable, so Dispose or ClosePopup before any animation has nothing
        /// to stop.
        /// </summary>
        private IDisposable _countDisposable = Disposable.Empty;

        public VipBenefitsPopup(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        [Inject]
        public PopupQueue PopupQueue { get; set; }

        /// <summary>
        /// Queues the popup; the points run from fromBalance to the current balance in one
        /// second.
        /// </summary>
        public void ShowAnimated(int fromBalance)
        {
            var user = _networkManager.Client.User.DbEntity;
            var toBalance = user.VipBalance;
            Rank = user.GetVipRank(_networkManager.Client.ServerUtcNow).Nr;
            Balance = fromBalance;
            // Stops a count still running from an earlier call before a new one starts.
            _countDisposable.Dispose();
            var step = 0;
            _countDisposable = Observable.Interval(TimeSpan.FromSeconds(1.0 / CountSteps)).Subscribe(_ =>
            {
                step++;
                // Multiplying before dividing keeps integer precision: from 100 to 150, step 1
                // gives 100 + 50 * 1 / 20 = 102, and step 20 gives exactly 150. A lower target
                // counts down the same way.
                Balance = fromBalance + (toBalance - fromBalance) * step / CountSteps;
                if (step >= CountSteps)
                {
                    // Ends the interval after the last tick, so Balance stays on toBalance.
                    _countDisposable.Dispose();
                }
            });
            // The timer is already running when the popup is queued.
            ShowPopup();
        }

        public void ShowPopup()
        {
            PopupQueue.AddToQueue(this);
        }

        public void ClosePopup()
        {
            _countDisposable.Dispose();
            PopupQueue.RemoveFromQueue(this);
        }

        public void Dispose()
        {
            _countDisposable.Dispose();
        }

        public Property<bool> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }

        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value, false); }
        }

        public Property<int> BalanceProperty
        {
            get { return _privateBalanceProperty; }
        }

        public int Balance
        {
            get { return BalanceProperty.GetValue(); }
            set { BalanceProperty.SetValue(value, false); }
        }

        public Property<int> RankProperty
        {
            get { return _privateRankProperty; }
        }

        public int Rank
        {
            get { return RankProperty.GetValue(); }
            set { RankProperty.SetValue(value, false); }
        }
    }
}
