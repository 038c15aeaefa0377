/*
 * Fills the popup's two bound texts from localization keys built from the hero's class id, then
 * hands the popup to the popup queue; closing removes it from the same queue.
 */
using Assets.Scripts.Contexts.MenuContext.Popup;
using EZData;
using Ninject;
using UnityClient.Heroes;

namespace QuaneRel.UI.Menu.Heroes
{
    /// <summary>
    /// Popup introducing a hero that was just unlocked: its name and how it plays.
    /// </summary>
    public class HowToPlayHeroPopup : EZData.Context, IQueablePopup
    {
        /// <summary>
        /// Ninject sets this through property injection, so the popup must come from the kernel
        /// before Show, ShowPopup or ClosePopup is called.
        /// </summary>
        [Inject]
        public PopupQueue PopupQueue { get; set; }

        public void Show(IdleHero hero)
        {
            int classId = hero.Character.PublicInfo.ClassId;
            // For class id 3 the keys are HERO_ID_3_FULLNAME and HERO_ID_3_DESCR; only the name is
            // upper-cased.
            HeroName = Language.Get("HERO_ID_" + classId + "_FULLNAME").ToUpper();
            Description = Language.Get("HERO_ID_" + classId + "_DESCR");
            // Both texts are set before the popup is queued.
            ShowPopup();
        }

        public void ShowPopup()
        {
            // This only hands the popup to the queue; nothing in this class sets Visible.
            PopupQueue.AddToQueue(this);
        }

        public void ClosePopup()
        {
            PopupQueue.RemoveFromQueue(this);
        }

        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
        public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }
        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }

        private readonly Property<string> _privateHeroNameProperty = new Property<string>();
        public Property<string> HeroNameProperty { get { return _privateHeroNameProperty; } }
        public string HeroName
        {
            get { return HeroNameProperty.GetValue(); }
            set { HeroNameProperty.SetValue(value); }
        }

        private readonly Property<string> _privateDescriptionProperty = new Property<string>();
        public Property<string> DescriptionProperty { get { return _privateDescriptionProperty; } }
        public string Description
        {
            get { return DescriptionProperty.GetValue(); }
            set { DescriptionProperty.SetValue(value); }
        }
    }
}
