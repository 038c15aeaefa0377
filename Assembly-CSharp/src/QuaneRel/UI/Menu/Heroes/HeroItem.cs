/*
 * Bindable model for one hero entry in a hero menu. Each display value (picked state, name,
 * description, icon, unlock badge) is an EZData property paired with a plain accessor, so setting
 * the accessor updates bound UI. Pick forwards the selection to the OnPick subscribers and passes
 * this item, so one handler can serve a whole list.
 */
using EZData;
using QuaneRel.Shared;
using System;

namespace QuaneRel.UI.Menu.Heroes
{
    public class HeroItem : EZData.Context
    {
        /// <summary>
        /// Plain auto-property with no EZData property behind it, so its changes reach no bindings.
        /// </summary>
        public int ClassID { get; set; }
        public Property<bool> PickedProperty { get; } = new Property<bool>();
        public bool Picked
        {
            get { return PickedProperty.GetValue(); }
            set { PickedProperty.SetValue(value); }
        }
        public Property<string> NameProperty { get; } = new Property<string>();
        public string Name
        {
            get { return NameProperty.GetValue(); }
            set { NameProperty.SetValue(value); }
        }

        public Property<string> DescriptionProperty { get; } = new Property<string>();
        public string Description
        {
            get { return DescriptionProperty.GetValue(); }
            set { DescriptionProperty.SetValue(value); }
        }

        public Property<string> IconProperty { get; } = new Property<string>();
        public string Icon
        {
            get { return IconProperty.GetValue(); }
            set { IconProperty.SetValue(value); }
        }

        public Property<bool> BadgeUnlockVisabilityProperty { get; } = new Property<bool>();
        public bool BadgeUnlockVisability
        {
            get { return BadgeUnlockVisabilityProperty.GetValue(); }
            set { BadgeUnlockVisabilityProperty.SetValue(value); }
        }

        public event Action<HeroItem> OnPick;
        public void Pick()
        {
            // With no subscriber Pick does nothing, and it never changes Picked itself.
            if (OnPick != null)
            {
                OnPick(this);
            }
        }
        public void SetHeroBadgeVisability(bool visible)
        {
            BadgeUnlockVisability = visible;
        }
    }
}
