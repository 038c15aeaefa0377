/*
 * Holds one bindable potion slot's colour and position. RefillPotionPopup places these on a circle
 * through Position and switches their colour with SetFilled.
 */
using EZData;
using UnityEngine;

public class PotionSlotContext : Context
{
    public PotionSlotContext()
    {
        // New slots start with the empty colour, so a slot shows empty until SetFilled(true) is
        // called on it.
        Color = emptyColor;
    }

    public void SetFilled(bool isFilled)
    {
        // True picks fullColor and false picks emptyColor; both are fixed values shared by every
        // slot.
        Color = !isFilled ? emptyColor : fullColor;
    }

	private readonly Property<Color> _privateColorProperty = new Property<Color>();
	public Property<Color> ColorProperty => _privateColorProperty;

	public Color Color
	{
		get => ColorProperty.GetValue();
		set => ColorProperty.SetValue(value);
	}

	private readonly Property<Vector3> _privatePositionProperty = new Property<Vector3>();
	public Property<Vector3> PositionProperty => _privatePositionProperty;

	public Vector3 Position
	{
		get => PositionProperty.GetValue();
		set => PositionProperty.SetValue(value);
	}

    private static readonly Color fullColor = new Color(0f, 0.941176474f, 0.98039217f);
    private static readonly Color emptyColor = new Color(0.5490196f, 0.5490196f, 0.5490196f);

}
