/*
 * A popup context that never shows itself directly: ShowPopup and ClosePopup only add it to or
 * remove it from the injected PopupQueue, and its bindable Visible flag is what views follow.
 */
using Assets.Scripts.Contexts.MenuContext.Popup;
using EZData;
using Ninject;
using QuaneRel.UI.Menu.Leagues;

namespace QuaneRel.Leaderboards
{
    /// <summary>
    /// Popup with the player's current and next league, queued with the other popups.
    /// </summary>
    public class MyLeaguePopup : EZData.Context, IQueablePopup
    {
        [Inject]
        public PopupQueue PopupQueue { get; set; }

        [Inject]
        public LeagueProgress LeagueProgress { get; set; }

        /// <summary>
        /// PopupQueue is property-injected, so this throws a NullReferenceException if called
        /// before injection has run.
        /// </summary>
        public void ShowPopup()
        {
            PopupQueue.AddToQueue(this);
        }

        public void ClosePopup()
        {
            PopupQueue.RemoveFromQueue(this);
        }

        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
        public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }
        /// <summary>
        /// Reads and writes go through VisibleProperty, so views bound to it see each change.
        /// </summary>
        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }
    }
}
