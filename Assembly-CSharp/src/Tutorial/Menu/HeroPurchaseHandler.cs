using Ninject;
using UnityClient.Heroes;
using UnityClient.Store;

namespace Tutorial.Menu
{
    /// <summary>
    /// Points the player to the hero unlock button; once a hero is bought, tells what comes next
    /// and, on a tap, goes on to the successor.
    /// </summary>
    public class HeroPurchaseHandler : TutorialHandler
    {
        private readonly IHeroStore _heroStore;
        private readonly string _descriptionBeforePurchasing;
        private readonly string _descriptionAfterPurchasing;

        public HeroPurchaseHandler(IHeroStore heroStore, string descriptionBeforePurchasing, string descriptionAfterPurchasing)
        {
            _heroStore = heroStore;
            _descriptionBeforePurchasing = descriptionBeforePurchasing;
            _descriptionAfterPurchasing = descriptionAfterPurchasing;
        }

        [Inject]
        public HeroUnlockerContext HeroUnlocker { get; set; }

        public override void Show()
        {
            base.Show();
            _heroStore.OnHeroPurchased += OnHeroPurchased;
            TutorialTip.Instance.ResetSize();
            TutorialTip.Instance.ActivateInteractableElement(HeroUnlocker.InteractableUnlock, 0.5f, 0.35f, _descriptionBeforePurchasing);
        }

        private void OnHeroPurchased(IdleHero hero)
        {
            _heroStore.OnHeroPurchased -= OnHeroPurchased;
            TutorialTip.Instance.DeactivateCurrentInteractableElement();
            TutorialTip.Instance.ActivateInteractableElement(0.5f, 0.5f, _descriptionAfterPurchasing, () =>
            {
                TutorialTip.Instance.Visible = false;
                ShowSuccessor();
            });
        }

        public override void Dispose()
        {
            _heroStore.OnHeroPurchased -= OnHeroPurchased;
        }
    }
}
