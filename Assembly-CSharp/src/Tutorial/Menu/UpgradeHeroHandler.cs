using System.Linq;
using QuaneRel.Specials.Armory;
using QuaneRel.Shared;
using Ninject;
using UnityClient;
using UnityClient.Store;
using UnityClient.Store.Purchasers;
using UnityClient.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Tutorial.Menu
{
    public class UpgradeHeroHandler : TutorialHandler
    {
        [Inject]
        public TutorialPopup TutorialPopup { get; set; }

        [Inject]
        public HeaderContext Header { get; set; }

        [Inject]
        public IWindowsHandler WindowsHandler { get; set; }

        private readonly ArmorPurchaser _armorPurchaser;
        private readonly INetworkManager _networkManager;
        private readonly ArmorStore ArmorStore;
        private readonly string _descriptionBeforeUpgrade;
        private readonly string _descriptionBeforeQuickDelivery;
        private readonly string _descriptionBeforeFit;
        private readonly string _descriptionAfterFit;
        private ScrollRect scrollRect;
        private int _purchaseIndex;

        [Inject]
        public ArmorUpgraderContext Armory { get; set; }

        public UpgradeHeroHandler(ArmorStore armorStore, string descriptionBeforeUpgrade,
            string descriptionBeforeQuickDelivery, string descriptionBeforeFit, string descriptionAfterFit)
        {
            ArmorStore = armorStore;
            _descriptionBeforeUpgrade = descriptionBeforeUpgrade;
            _descriptionBeforeQuickDelivery = descriptionBeforeQuickDelivery;
            _descriptionBeforeFit = descriptionBeforeFit;
            _descriptionAfterFit = descriptionAfterFit;
        }

        public override void Show()
        {
            ArmorStore.UpgradeSuccessor.OnDeactivated += OnPurchaseCompleted;
            ArmorStore.DeliverySuccessor.OnDeactivated += OnPurchaseCompleted;
            ArmorStore.FitSuccessor.OnDeactivated += OnUpgradeFinished;

            SimpleLogger.Logger.Log();

            var index = Armory.Armors.Items.IndexOf(i => i.Name.Contains("Shoes"));
            Armory.SelectOn(null, index);
            var gameObject = Armory.Armors.SelectedItem.BindedGameObject;
            var centerOnClick = gameObject.GetComponent<CenterOnClick>();
            centerOnClick.Center();

            TutorialPopup.Init(() => { Header.TutorialManager.CommonGrayscale = true; }, _descriptionBeforeUpgrade);
            TutorialPopup.Visible = true;
        }

        private void OnPurchaseCompleted()
        {
            _purchaseIndex++;
            if (_purchaseIndex == 1)
            {
                TutorialPopup.Init(() => { }, _descriptionBeforeQuickDelivery);
                TutorialPopup.Visible = true;
            }
            else if (_purchaseIndex == 2)
            {
                TutorialPopup.Init(() => { }, _descriptionBeforeFit);
                TutorialPopup.Visible = true;
            }
        }

        private void OnUpgradeFinished()
        {
            Debug.LogError("OnUpgradeFinished");
            TutorialPopup.Init(nextResult_AfterFit, _descriptionAfterFit);
            TutorialPopup.Visible = true;
        }

        private void nextResult_AfterFit()
        {
            SimpleLogger.Logger.Log();
            Header.TutorialManager.CommonGrayscale = false;
            if (scrollRect != null)
                scrollRect.horizontal = true;

            if (Successor != null)
            {
                Successor.Show();
            }

            MenuTutorialManager.CurrentPhase = MenuTutorialManager.TutorialPhase.Finished;

            ArmorStore.FitSuccessor.OnDeactivated -= OnUpgradeFinished;
            ArmorStore.UpgradeSuccessor.OnDeactivated -= OnPurchaseCompleted;
            ArmorStore.DeliverySuccessor.OnDeactivated -= OnPurchaseCompleted;
        }

        public override void Dispose()
        {
        }
    }
}
