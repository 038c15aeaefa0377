/*
 * Holds one named attribute with an integer value and a signed change for binding. Delta is kept
 * as text: 0 is stored as an empty string, and a null or empty text is read back as 0.
 */
using EZData;

public class AttributeContext : Context
{
	public AttributeContext()
	{
		
	}

	public Property<string> NameProperty { get; } = new Property<string>();

	public string Name
	{
		get { return NameProperty.GetValue(); }
		set { NameProperty.SetValue(value); }
	}

	public Property<int> ValueProperty { get; } = new Property<int>();

	public int Value
	{
		get { return ValueProperty.GetValue(); }
		set { ValueProperty.SetValue(value); }
	}

	public Property<string> DeltaProperty { get; } = new Property<string>();

	public int Delta
	{
		get { return !string.IsNullOrEmpty(DeltaProperty.GetValue()) ? int.Parse(DeltaProperty.GetValue()) : 0; }
		set { DeltaProperty.SetValue(value == 0 ? string.Empty : value.ToString()); }
	}
}
