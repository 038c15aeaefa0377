/*
 * Bindable data for one entry of a language list: the language name, the flag, and the selected,
 * visible and text-view states. Each value is held in an EZData Property that a view can bind to,
 * and the bool accessors read and write through those properties.
 */
using EZData;

public class LanguageCell : Context
{
    private readonly Property<string> _privateLanguageProperty = new Property<string>();
    private readonly Property<string> _privateFlagProperty = new Property<string>();
    private readonly Property<bool> _privateSelectedProperty = new Property<bool>();
    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
    private readonly Property<bool> _privateTextViewProperty = new Property<bool>();

    /// <summary>
    /// Language and flag are left at the properties' initial values; only Selected and Visible are
    /// set.
    /// </summary>
    public LanguageCell()
    {
        Selected = false;
        Visible = true;
    }

    /// <summary>
    /// Visible is always set to true here, whatever the other arguments are.
    /// </summary>
    public LanguageCell(string language, string flag, bool selected = false, bool textView = false)
    {
        LanguageProperty.SetValue(language, false);
        FlagProperty.SetValue(flag, false);
        Selected = selected;
        TextView = textView;
        Visible = true;
    }

    /// <summary>
    /// Reassigns an existing cell's content but leaves Visible untouched, so a cell that was hidden
    /// stays hidden after Init.
    /// </summary>
    public void Init(string language, string flag, bool selected, bool textView)
    {
        LanguageProperty.SetValue(language, false);
        FlagProperty.SetValue(flag, false);
        Selected = selected;
        TextView = textView;
    }

    public Property<string> LanguageProperty
    {
        get { return _privateLanguageProperty; }
    }

    public Property<string> FlagProperty
    {
        get { return _privateFlagProperty; }
    }

    public Property<bool> SelectedProperty
    {
        get { return _privateSelectedProperty; }
    }

    public bool Selected
    {
        get { return SelectedProperty.GetValue(); }
        set { SelectedProperty.SetValue(value, false); }
    }

    public Property<bool> VisibleProperty
    {
        get { return _privateVisibleProperty; }
    }

    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set { VisibleProperty.SetValue(value, false); }
    }

    public Property<bool> TextViewProperty
    {
        get { return _privateTextViewProperty; }
    }

    public bool TextView
    {
        get { return TextViewProperty.GetValue(); }
        set { TextViewProperty.SetValue(value, false); }
    }
}
