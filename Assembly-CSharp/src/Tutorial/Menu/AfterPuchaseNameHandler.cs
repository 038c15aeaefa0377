using UnityClient.Messaging;

namespace Tutorial.Menu
{
    /// <summary>
    /// After the nickname is set: points the player to the ability library and goes on to the
    /// successor once the talents button is tapped.
    /// </summary>
    public class AfterPuchaseNameHandler : TutorialHandler, IHandleMessage<TalentsButtonTapMessage>
    {
        private readonly string _descriptionAfterNamePurchasing;

        public AfterPuchaseNameHandler(string descriptionAfterNamePurchasing)
        {
            _descriptionAfterNamePurchasing = descriptionAfterNamePurchasing;
        }

        public override void Show()
        {
            base.Show();
            SaveProgress();

            MessageBus.Global.Subscribe<TalentsButtonTapMessage>(this);
            TutorialTip.Instance.ResetSize();
            TutorialTip.Instance.ActivateInteractableElement(0.5f, 0.3f, _descriptionAfterNamePurchasing);
        }

        protected virtual void SaveProgress()
        {
            SaveCurrentHandlerToPhase2();
        }

        public void Handle(object sender, TalentsButtonTapMessage message)
        {
            MessageBus.Global.Unsubscribe<TalentsButtonTapMessage>(this);
            if (MenuTutorialManager.CurrentPhase == MenuTutorialManager.TutorialPhase.Phase2)
            {
                TutorialDataHandler.FuseRegisterTutorialStep(3);
            }
            TutorialTip.Instance.Visible = false;
            ShowSuccessor();
        }

        public override void Dispose()
        {
            MessageBus.Global.Unsubscribe<TalentsButtonTapMessage>(this);
        }
    }
}
