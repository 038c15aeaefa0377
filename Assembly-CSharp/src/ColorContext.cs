/*
 * Models one color choice button. The constructor stores the raw color name and sets a default
 * icon and background sprite, but it leaves the displayed Name unset until Select, DeSelect or
 * Touch runs. Each of those rebuilds Name by putting a pressed or normal text prefix in front of
 * the raw name, and Select and DeSelect also switch the background between the pressed and normal
 * footer sprites.
 */
using EZData;

public class ColorContext : Context
{
	#region Private Variables

	private const string TEXT_COLOR_NORMAL = "[544234]";
	private const string TEXT_COLOR_PRESSED = "[f5b247]";
	private const string BUTTON_SPRITE_NAME = "btn_footer";
	private const string PRESSED_SPRITE_TYPE = "_pressed";
	private const string NORMAL_SPRITE_TYPE = "_normal";
    private SelectColorContext _context;
    private const string ACTIVE_SPRITE_TYPE = "_pressed";
	private const string CONTEXT_PREFIX = "";

    #endregion

    #region Public Variables

    public string name;

	public ColorContext(string color, SelectColorContext context)
	{
        _context = context;
        name = color;
		IconName = "global_2nd";
		BackgroundName = "btn_footer_normal";
	}

	#region Icon

	public Property<string> IconNameProperty { get; } = new Property<string>();

	public string IconName
	{
		get { return IconNameProperty.GetValue(); }
		set { IconNameProperty.SetValue(value); }
	}

	#endregion

	#region Background

	public Property<string> BackgroundNameProperty { get; } = new Property<string>();

	public string BackgroundName
	{
		get { return BackgroundNameProperty.GetValue(); }
		set { BackgroundNameProperty.SetValue(value); }
	}

	#endregion

	#region Name

	public Property<string> NameProperty { get; } = new Property<string>();

	public string Name
	{
		get { return NameProperty.GetValue(); }
		set { NameProperty.SetValue(value); }
	}

	#endregion

	#endregion

	#region Methods

    public void Select()
    {
        // The sprite name is the base plus a suffix, giving "btn_footer_pressed" here and
        // "btn_footer_normal" in DeSelect, which matches the constructor's starting value.
        BackgroundName = BUTTON_SPRITE_NAME + PRESSED_SPRITE_TYPE;
        Name = TEXT_COLOR_PRESSED + name;
    }

    public void DeSelect()
    {
        BackgroundName = BUTTON_SPRITE_NAME + NORMAL_SPRITE_TYPE;
        Name = TEXT_COLOR_NORMAL + name;
    }

	bool _released = true;

    public void Touch()
    {
		// Touch only toggles the text prefix and leaves the background alone. Because _released
		// starts true, the first touch shows the pressed prefix and the second restores the normal
		// one.
		_released = !_released;

		if (!_released)
		{
			Name = TEXT_COLOR_PRESSED + name;
		}
		else
		{
			Name = TEXT_COLOR_NORMAL + name;
		}
    }

    #endregion
}
