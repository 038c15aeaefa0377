/*
 * Holds the popup's visibility and the chosen symbol name as EZData properties. ShowPopup opens
 * the popup, and Select stores a name and closes it in one call.
 */
using EZData;

namespace QuaneRel.Context.Menu.Orden.BadgeCustomizer
{
    /// <summary>
    /// Popup for picking a clan blazon symbol; SelectedName is the picked symbol's name ("1" until
    /// one is picked).
    /// </summary>
    public class SymbolPopupContext : EZData.Context
    {
        public SymbolPopupContext()
        {
            // Gives the name a value before any selection. Closing the popup without Select leaves
            // the last name in place.
            SelectedName = "1";
        }

        public void ShowPopup()
        {
            Visible = true;
        }

        public void Select(string symbolName)
        {
            SelectedName = symbolName;
            // The name is set before hiding, so anything reacting to the close already sees the
            // new symbol.
            Visible = false;
        }

        private readonly Property<string> _privateSelectedNameProperty = new Property<string>();
        public Property<string> SelectedNameProperty { get { return _privateSelectedNameProperty; } }
        public string SelectedName
        {
            get { return SelectedNameProperty.GetValue(); }
            set { SelectedNameProperty.SetValue(value); }
        }

        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
        public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }
        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }
    }
}
