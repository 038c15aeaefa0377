/*
 * A bindable data row: each of its three strings lives in an EZData Property that views bind to,
 * with a plain get/set wrapper beside it that reads and writes through that Property.
 */
using EZData;

namespace QuaneRel.Leaderboards
{
    /// <summary>
    /// One row of a tournament's reward list: the places it covers and what they win.
    /// </summary>
    public class UIRewardItem : EZData.Context
    {
        /// <summary>
        /// Created once and never replaced, so bindings made to these Property objects stay valid
        /// for the item's whole life.
        /// </summary>
        private readonly Property<string> _privateIconProperty = new Property<string>();
        private readonly Property<string> _privateTitleProperty = new Property<string>();
        private readonly Property<string> _privateConditionProperty = new Property<string>();

        public Property<string> IconProperty
        {
            get { return _privateIconProperty; }
        }

        public string Icon
        {
            get { return IconProperty.GetValue(); }
            // Passes false as a second argument, unlike the one-argument SetValue in the other
            // contexts; all three setters here use this same form.
            set { IconProperty.SetValue(value, false); }
        }

        public Property<string> TitleProperty
        {
            get { return _privateTitleProperty; }
        }

        public string Title
        {
            get { return TitleProperty.GetValue(); }
            set { TitleProperty.SetValue(value, false); }
        }

        /// <summary>
        /// The places, e.g. "2-10 places".
        /// </summary>
        public Property<string> ConditionProperty
        {
            get { return _privateConditionProperty; }
        }

        public string Condition
        {
            get { return ConditionProperty.GetValue(); }
            set { ConditionProperty.SetValue(value, false); }
        }
    }
}
