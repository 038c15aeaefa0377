/*
 * Holds bindable icon, amount and visibility properties for a reward view. Between the constructor
 * and Dispose it is subscribed to the master service's rate-us event. The rate-us handler and Show
 * only write log lines and set none of the bindable properties.
 */
namespace UI.Menu
{
    using QuaneRel.Db.Model.Entities.Static;
    using System;
    using UnityClient;

    public class RewardHandler : EZData.Context, IDisposable
    {
        private readonly INetworkManager _networkManager;

        private readonly EZData.Property<string> _privateRewardIconProperty = new EZData.Property<string>();
        private readonly EZData.Property<int> _privateRewardAmountProperty = new EZData.Property<int>();
        private readonly EZData.Property<bool> _privateVisibleProperty = new EZData.Property<bool>();

        public RewardHandler(INetworkManager networkManager)
        {
            this._networkManager = networkManager;
            // networkManager.Client must already exist at construction; the subscription stays
            // until Dispose is called.
            this._networkManager.Client.MasterService.OnRateUs += new Action(this.client_OnRateUs);
        }

        private void client_OnRateUs()
        {
            SimpleLogger.Logger.Log();
        }

        public void Dispose()
        {
            // A new delegate for the same method and target compares equal, so this removes the
            // handler added in the constructor.
            this._networkManager.Client.MasterService.OnRateUs -= new Action(this.client_OnRateUs);
        }

        public void Show(Reward reward)
        {
            // reward must not be null, because its Id is read for the log line.
            SimpleLogger.Logger.Log("reward = " + reward.Id, false);
        }

        public EZData.Property<string> RewardIconProperty
        {
            get
            {
                return this._privateRewardIconProperty;
            }
        }

        public string RewardIcon
        {
            get
            {
                return this.RewardIconProperty.GetValue();
            }
            set
            {
                this.RewardIconProperty.SetValue(value, false);
            }
        }

        public EZData.Property<int> RewardAmountProperty
        {
            get
            {
                return this._privateRewardAmountProperty;
            }
        }

        public int RewardAmount
        {
            get
            {
                return this.RewardAmountProperty.GetValue();
            }
            set
            {
                this.RewardAmountProperty.SetValue(value, false);
            }
        }

        public EZData.Property<bool> VisibleProperty
        {
            get
            {
                return this._privateVisibleProperty;
            }
        }

        public bool Visible
        {
            get
            {
                return this.VisibleProperty.GetValue();
            }
            set
            {
                this.VisibleProperty.SetValue(value, false);
            }
        }
    }
}
