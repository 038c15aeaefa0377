namespace Tutorial.Menu
{
    /// <summary>
    /// Shows a text in the middle of the screen; a tap on it goes on to the successor.
    /// </summary>
    public class InfoHandler : TutorialHandler
    {
        private readonly string _description;

        public InfoHandler(string description)
        {
            _description = description;
        }

        public override void Show()
        {
            base.Show();
            TutorialTip.Instance.ResetSize();
            TutorialTip.Instance.ActivateInteractableElement(0.5f, 0.5f, _description, () =>
            {
                TutorialTip.Instance.Visible = false;
                ShowSuccessor();
            });
        }
    }
}
