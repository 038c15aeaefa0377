/*
 * A badge shown in a list of presets, adding selection, a lock and a required level to the custom
 * badge context. Select does nothing while Locked. Otherwise it passes this badge to
 * SelectPresetBadge.ChooseBadge and then marks itself selected, so SelectPresetBadge must be set
 * first. Custom builds a default preset the same way the base class does.
 */
using EZData;

namespace QuaneRel.Context.Menu.Orden.BadgeCustomizer.Badges
{
    public class PresetBadgeContext : CustomBadgeContext
    {
        public PresetBadgeContext(Badge badge) : base(badge)
        {
        }

        public SelectPresetBadgeContext SelectPresetBadge { get; set; }

        /// <summary>
        /// Only Locked gates selection, and RequiredLevel is not checked here. ChooseBadge runs
        /// before Selected is set, so that call still sees this badge as unselected.
        /// </summary>
        public virtual void Select()
        {
            if(Locked)
                return;
            
            SelectPresetBadge.ChooseBadge(this, true);
            Selected = true;
        }

        public void DeSelect()
        {
            Selected = false;            
        }

        private readonly Property<bool> _privateIsCustomProperty = new Property<bool>();
        public Property<bool> IsCustomProperty { get { return _privateIsCustomProperty; } }
        public bool IsCustom
        {
            get { return IsCustomProperty.GetValue(); }
            set { IsCustomProperty.SetValue(value); }
        }

        private readonly Property<bool> _privateSelectedProperty = new Property<bool>();
        public Property<bool> SelectedProperty { get { return _privateSelectedProperty; } }
        public bool Selected
        {
            get { return SelectedProperty.GetValue(); }
            set { SelectedProperty.SetValue(value); }
        }        
        
        /// <summary>
        /// RequiredLevel and Locked are stored separately, and nothing in this class derives one
        /// from the other.
        /// </summary>
        private readonly Property<int> _privateRequiredLevelProperty = new Property<int>();
        public Property<int> RequiredLevelProperty { get { return _privateRequiredLevelProperty; } }
        public int RequiredLevel
        {
            get { return RequiredLevelProperty.GetValue(); }
            set { RequiredLevelProperty.SetValue(value); }
        }
        
        private readonly Property<bool> _privateLockedProperty = new Property<bool>();
        public Property<bool> LockedProperty { get { return _privateLockedProperty; } }
        public bool Locked
        {
            get { return LockedProperty.GetValue(); }
            set { LockedProperty.SetValue(value); }
        }
        
        /// <summary>
        /// Hides the base-class Custom so that it returns a PresetBadgeContext. A new instance is
        /// built on every read, with IsPremium set false explicitly, while IsCustom, Locked and
        /// Selected keep their default of false.
        /// </summary>
        public static new PresetBadgeContext Custom
        {
            get
            {
                var badgesRepository = (BadgesRepository) UnityEngine.Resources.Load("UI/OrdenBadges/BadgesRepo", typeof(BadgesRepository));
                
                var @base = badgesRepository.GetAllBases()[0];
                var ornament = badgesRepository.GetAllOrnaments()[0];
                var blazon = badgesRepository.GetAllBlazons()[0];
                var badge = new Badge(@base, ornament, blazon, null);
                
                var baseContext = new BaseContext().Configure(@base);
                var ornamentContext = new OrnamentContext().Configure(ornament);
                var blazonContext = new BlazonContext().Configure(blazon);

                var context = new PresetBadgeContext(badge)
                {
                    Base = baseContext,
                    Ornament = ornamentContext,
                    Blazon = blazonContext,
                    IsPremium = false
                };

                return context;
            }
        }
    }
}
