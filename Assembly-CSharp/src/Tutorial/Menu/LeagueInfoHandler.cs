using Ninject;
using UnityClient.UI;

namespace Tutorial.Menu
{
    /// <summary>
    /// Opens the league window and tells the player they now play in a league; a tap goes on to the
    /// successor.
    /// </summary>
    public class LeagueInfoHandler : TutorialHandler
    {
        private readonly string _description;

        public LeagueInfoHandler(string descrition)
        {
            _description = descrition;
        }

        [Inject]
        public IWindowsHandler WindowsHandler { get; set; }

        public override void Show()
        {
            base.Show();
            WindowsHandler.ShowWindowByName(WindowType.League);
            TutorialTip.Instance.ResetSize();
            TutorialTip.Instance.ActivateInteractableElement(0.5f, 0.5f, _description, () =>
            {
                TutorialTip.Instance.Visible = false;
                ShowSuccessor();
            });
        }
    }
}
