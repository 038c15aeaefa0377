/*
 * Holds four bindable text values for one slot offer: an icon, a secondary icon, a description and
 * a secondary description. Each value lives in a private Property<string> and is exposed twice,
 * once as the Property object for bindings and once as a plain string that reads and writes
 * through GetValue and SetValue, so setting the string updates whatever is bound to the property.
 */
using EZData;

public class FreeSlotItem : Context{
    private readonly Property<string> _privateIconProperty = new Property<string> ();
    public Property<string> IconProperty {
        get { return _privateIconProperty; }
    }
    public string Icon {
        get { return IconProperty.GetValue (); }
        set { IconProperty.SetValue (value); }
    }
    private readonly Property<string> _privateSubIconProperty = new Property<string> ();
    public Property<string> SubIconProperty {
        get { return _privateSubIconProperty; }
    }
    public string SubIcon {
        get { return SubIconProperty.GetValue (); }
        set { SubIconProperty.SetValue (value); }
    }
    private readonly Property<string> _privateDescriptionProperty = new Property<string> ();
    public Property<string> DescriptionProperty {
        get { return _privateDescriptionProperty; }
    }
    public string Description {
        get { return DescriptionProperty.GetValue (); }
        set { DescriptionProperty.SetValue (value); }
    }
    private readonly Property<string> _privateSubDescriptionProperty = new Property<string> ();
    public Property<string> SubDescriptionProperty {
        get { return _privateSubDescriptionProperty; }
    }
    public string SubDescription {
        get { return SubDescriptionProperty.GetValue (); }
        set { SubDescriptionProperty.SetValue (value); }
    }
}
