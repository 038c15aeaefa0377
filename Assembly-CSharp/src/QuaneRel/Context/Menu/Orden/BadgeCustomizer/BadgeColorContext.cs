/*
 * Holds one selectable colour swatch for the badge picker as bindable EZData properties: its
 * position in the picker's list, its colour, whether it is selected and whether it is shown.
 * Select first asks the owning picker to clear every swatch, then marks this one selected, reports
 * a UI event, and hands its colour to the picker as the primary or secondary colour depending on
 * the Primary flag, which the picker sets whenever a tab is opened.
 */
using EZData;
using UnityEngine;

namespace QuaneRel.Context.Menu.Orden.BadgeCustomizer
{
	public class BadgeColorContext : EZData.Context
	{
		private readonly BadgeColorPicker _badgeColorPicker;
	    private readonly Property<int> _privateIndexProperty = new Property<int>();

	    private readonly Property<Color> _privateValueProperty = new Property<Color>();

	    private readonly Property<bool> _privateSelectedProperty = new Property<bool>();

	    /// <summary>
	    /// Swatches start visible; the other properties start at their type defaults.
	    /// </summary>
	    private readonly Property<bool> _privateVisibleProperty = new Property<bool>(true);

	    public BadgeColorContext(BadgeColorPicker badgeColorPicker)
		{
			_badgeColorPicker = badgeColorPicker;
		}

		/// <summary>
		/// Write-only from outside; BadgeColorPicker sets it on every swatch when a tab opens, and
		/// Select reads it to choose the primary or secondary path.
		/// </summary>
		public bool Primary { private get; set; }

		public void Select()
		{
		    // Clearing all swatches before setting Selected leaves at most one selected, even when
		    // this swatch was already selected.
		    _badgeColorPicker.DeSelectColors();
            Selected = true;
            if (Primary)
            {
                // Index comes from the picker's collection Add result, so the event names count
                // from one: index 0 gives colour_a_1.
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("colour_a_" + (Index + 1));
                _badgeColorPicker.SelectPrimaryColor(Value);
            }
            else
            {
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("colour_b_" + (Index + 1));
                _badgeColorPicker.SelectSecondaryColor(Value);
            }
            Debug.Log("Select badge");
		}

	    public void DeSelect()
	    {
	        Selected = false;
	    }

	    public Property<int> IndexProperty
	    {
	        get { return _privateIndexProperty; }
	    }

	    public int Index
	    {
            get { return IndexProperty.GetValue(); }
            set { IndexProperty.SetValue(value); }
	    }

	    public Property<Color> ValueProperty
	    {
	        get { return _privateValueProperty; }
	    }

	    public Color Value
	    {
            get { return ValueProperty.GetValue(); }
            set { ValueProperty.SetValue(value); }
	    }

	    public Property<bool> SelectedProperty
	    {
	        get { return _privateSelectedProperty; }
	    }

	    public bool Selected
	    {
            get { return SelectedProperty.GetValue(); }
            set { SelectedProperty.SetValue(value); }
	    }

	    public Property<bool> VisibleProperty
	    {
	        get { return _privateVisibleProperty; }
	    }

	    public bool Visible
	    {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
	    }
	}
}
