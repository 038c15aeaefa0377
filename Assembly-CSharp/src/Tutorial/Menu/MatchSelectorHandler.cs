using Ninject;

namespace Tutorial.Menu
{
    /// <summary>
    /// Points the player to the fight button; when the match selector opens, tells them the
    /// tutorial is over and, on a tap, ends the menu tutorial (or goes on to the successor).
    /// </summary>
    public class MatchSelectorHandler : TutorialHandler
    {
        private readonly string _description;
        private readonly string _finishTutorDescription;

        public MatchSelectorHandler(string description, string finishTutorDescription)
        {
            _description = description;
            _finishTutorDescription = finishTutorDescription;
        }

        [Inject]
        public MenuContext Menu { get; set; }

        [Inject]
        public MatchSelectorContext MatchSelector { get; set; }

        public override void Show()
        {
            base.Show();
            MatchSelector.VisibleProperty.OnChange += MatchSelectorOpened;
            TutorialTip.Instance.ResetSize();
            TutorialTip.Instance.ActivateInteractableElement(Menu.InteractableFightButton, 0.5f, 0.5f, _description);
        }

        private void MatchSelectorOpened()
        {
            if (!MatchSelector.Visible)
            {
                return;
            }

            MatchSelector.VisibleProperty.OnChange -= MatchSelectorOpened;
            TutorialTip.Instance.DeactivateCurrentInteractableElement();
            TutorialTip.Instance.ActivateInteractableElement(0.5f, 0.5f, _finishTutorDescription, () =>
            {
                TutorialTip.Instance.Visible = false;
                MenuTutorialManager.CurrentPhase = MenuTutorialManager.TutorialPhase.Finished;
                ShowSuccessor();
            });
        }

        public override void Dispose()
        {
            MatchSelector.VisibleProperty.OnChange -= MatchSelectorOpened;
        }
    }
}
