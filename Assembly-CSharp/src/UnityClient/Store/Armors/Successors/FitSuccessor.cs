using System;

namespace UnityClient.Store.Armors.Successors
{
    /// <summary>
    /// The upgrade has been delivered and waits to be fitted; fitting asks the server to finish
    /// the upgrade, which it confirms with the upgrade-delivered event.
    /// </summary>
    public class FitSuccessor : ArmorStoreSuccessor
    {
        private readonly INetworkManager _networkManager;

        public event Action OnUpgradeFinished;

        public FitSuccessor(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        public void Fit()
        {
            if (!Activated)
            {
                SimpleLogger.Logger.Log("Nothing to fit");
                return;
            }
            _networkManager.Client.MasterService.RequestFinishItemUpgrade(Armor.Entity);
        }

        internal void RaiseUpgradeFinished()
        {
            if (OnUpgradeFinished != null)
            {
                OnUpgradeFinished();
            }
        }

        protected override bool Holds
        {
            get { return Armor != null && Armor.IsInFitState; }
        }
    }
}
