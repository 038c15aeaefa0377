/*
 * One hero button in the footer of a hero selector, holding its label, icon, colors and
 * notification badge as observable properties. Changes to the button's position decide selection.
 * When its x lies within half a cell of the footer layout's center and the selector is visible, it
 * moves the selector and selects this hero; otherwise it deselects. Selecting resets every button
 * in the selector's list before styling this one as pressed. The position handler is attached in
 * the constructor and detached in Dispose.
 */
using System;
using System.Collections.Generic;
using EZData;
using Ninject;
using UI.Menu.Heroes;
using UnityClient.Common;
using UnityClient.Heroes;
using UnityEngine;
using System.Text;

public class HeroContext : Context, IInitializable, ILocalizable, INotifiable, IDisposable
{
	public string Qualifier { get; set; }

	private readonly IdleHero _hero;

	private readonly HeroSelectorContext _heroSelector;

	private string _name;

    private bool _init;

    /// <summary>
    /// Tracks whether the pressed styling is applied, so position updates do not repeat Select or
    /// DeSelect.
    /// </summary>
    private bool selected;

    private const string TEXT_COLOR_NORMAL = "#C5C5C5";

    private const string TEXT_COLOR_PRESSED = "#ce1ae1";

    private const string BUTTON_SPRITE_NAME = "btn_footer";

    private const string PRESSED_SPRITE_TYPE = "_pressed";

    private const string NORMAL_SPRITE_TYPE = "_normal";

    private const string ACTIVE_SPRITE_TYPE = "_activated";

    private const string NORMAL_BACKGROUND_TYPE = "_activated";

    private const string CONTEXT_PREFIX = "icon_";

    private Color32 ICON_COLOR_NORMAL = new Color32(255, 255, 255, 255);

    private Color32 ICON_COLOR_ACTIVE = new Color32(205, 50, 230, 255);

    /// <summary>
    /// Alpha 51 out of 255 gives the resting button about 20 percent opacity.
    /// </summary>
    private Color32 BUTTON_COLOR_NORMAL = new Color32(255, 255, 255, 51);

    private Color32 BUTTON_COLOR_PRESSED = new Color32(205, 50, 230, 255);

	private readonly Property<KeyValuePair<string, string>> _privateIconProperty = new Property<KeyValuePair<string, string>>();

	private readonly Property<string> _privateIconNameProperty = new Property<string>();

	private readonly Property<string> _privateBackgroundNameProperty = new Property<string>();

	private readonly Property<string> _privateNameProperty = new Property<string>();

	private readonly Property<Color> _privateButtonColorProperty = new Property<Color>();

	private readonly Property<Color> _privateIconColorProperty = new Property<Color>();

	/// <summary>
	/// Reused by GetStringByTextAndColor to build label text.
	/// </summary>
	private StringBuilder _colorTextBuilder = new StringBuilder();

	private readonly Property<Vector3> _privatePositionProperty = new Property<Vector3>();

	private readonly Property<int> _privateNotificationsProperty = new Property<int>();

	/// <summary>
	/// A null hero gets an empty name and no icon. For a hero named Mage, the icon key is "mage"
	/// and the localization key is HERO_MAGE.
	/// </summary>
	public HeroContext(IdleHero hero, HeroSelectorContext heroSelector)
	{
		this._hero = hero;
		this._heroSelector = heroSelector;
		if (hero != null)
		{
			Icon = new KeyValuePair<string, string>(hero.Name.ToLower(), "hero_icons");
			this._name = Language.Get("HERO_" + this._hero.Name.ToUpper(), "localization");
		}
		else
		{
			this._name = string.Empty;
		}
		PositionProperty.OnChange += positionProperty_OnChange;
	}

    /// <summary>
    /// The target and threshold come from the FooterGridLayoutGroup above the bound object. With a
    /// cell width of 200 and a center x of 0, a position x of 80 is active (80 &lt; 100) and 120 is
    /// not. When _init is true, both values stay 0, the strict comparison is never true, and the
    /// button can only deselect.
    /// </summary>
    private void positionProperty_OnChange()
    {
        float targetPos = 0;
        float threshold = 0;
		if(!_init)
		{
			var layoutGroup = BindedGameObject.GetComponentInParent<UnityEngine.UI.FooterGridLayoutGroup>();
			threshold = layoutGroup.cellSize.x / 2f;
			targetPos = layoutGroup.center.position.x;
		}
		bool active = Mathf.Abs(Position.x - targetPos) < threshold;
		if (active && this._heroSelector.Visible) 
		{
			this._heroSelector.Move();
			if(!selected)
				Select();
		}
		else
		{
			if(selected)
				DeSelect();
		}
    }

	/// <summary>
	/// Sets the gray label, the "icon_&lt;name&gt;_normal" sprite when a hero exists, and the
	/// resting button color. IconColor keeps its default here.
	/// </summary>
	public void Initialize()
	{
        Name = GetStringByTextAndColor(this._name, TEXT_COLOR_NORMAL);
		if(_hero != null)
        	IconName = CONTEXT_PREFIX + _hero.Name.ToLower() + NORMAL_SPRITE_TYPE;
        ButtonColor = BUTTON_COLOR_NORMAL;
	}

	public Property<KeyValuePair<string, string>> IconProperty
	{
		get
		{
			return this._privateIconProperty;
		}
	}

	public KeyValuePair<string, string> Icon
	{
		get
		{
			return this.IconProperty.GetValue();
		}
		set
		{
			this.IconProperty.SetValue(value, false);
		}
	}

	public Property<string> IconNameProperty
	{
		get
		{
			return this._privateIconNameProperty;
		}
	}

	public string IconName
	{
		get
		{
			return this.IconNameProperty.GetValue();
		}
		set
		{
			this.IconNameProperty.SetValue(value, false);
		}
	}

	public Property<string> BackgroundNameProperty
	{
		get
		{
			return this._privateBackgroundNameProperty;
		}
	}

	public string BackgroundName
	{
		get
		{
			return this.BackgroundNameProperty.GetValue();
		}
		set
		{
			this.BackgroundNameProperty.SetValue(value, false);
		}
	}

	public Property<string> NameProperty
	{
		get
		{
			return this._privateNameProperty;
		}
	}

	public string Name
	{
		get
		{
			return this.NameProperty.GetValue();
		}
		set
		{
			this.NameProperty.SetValue(value, false);
		}
	}

	public Property<Color> ButtonColorProperty
	{
		get
		{
			return this._privateButtonColorProperty;
		}
	}

	public Color ButtonColor
	{
		get
		{
			return this.ButtonColorProperty.GetValue();
		}
		set
		{
			this.ButtonColorProperty.SetValue(value, false);
		}
	}

	public Property<Color> IconColorProperty
	{
		get
		{
			return this._privateIconColorProperty;
		}
	}

	public Color IconColor
	{
		get
		{
			return this.IconColorProperty.GetValue();
		}
		set
		{
			this.IconColorProperty.SetValue(value, false);
		}
	}

	public IdleHero Hero
	{
		get
		{
			return this._hero;
		}
	}

	/// <summary>
	/// The selector is switched to this hero first. The loop then deselects every item, including
	/// this one, so the pressed styling must come after it.
	/// </summary>
	public void Select()
	{
		_heroSelector.ChangeHero(this._hero);
		foreach (var item in _heroSelector.Heroes.Items)
		{
			item.DeSelect();
		}
        selected = true;
        this.IconColor = ICON_COLOR_ACTIVE;
        this.ButtonColor = BUTTON_COLOR_PRESSED;
        this.BackgroundName = BUTTON_SPRITE_NAME + ACTIVE_SPRITE_TYPE;
        Name = GetStringByTextAndColor(_name, TEXT_COLOR_PRESSED);
	}

	public void DeSelect()
	{
        selected = false;
        this.IconColor = ICON_COLOR_NORMAL;
        ButtonColor = BUTTON_COLOR_NORMAL;
        this.BackgroundName = BUTTON_SPRITE_NAME + NORMAL_BACKGROUND_TYPE;
        Name = GetStringByTextAndColor(_name, TEXT_COLOR_NORMAL);
	}

    /// <summary>
    /// Wraps text in a rich-text color tag, so ("Mage", "#C5C5C5") gives
    /// "&lt;color=#C5C5C5&gt;Mage&lt;/color&gt;". The shared builder is emptied on each call.
    /// </summary>
    private string GetStringByTextAndColor(string text, string colorHext)
    {
      _colorTextBuilder.Length = 0;
      _colorTextBuilder.Append("<color=").Append(colorHext).Append(">").Append(text).Append("</color>");
      return _colorTextBuilder.ToString();
    }

	public Property<Vector3> PositionProperty
	{
		get
		{
			return this._privatePositionProperty;
		}
	}

	public Vector3 Position
	{
		get
		{
			return this.PositionProperty.GetValue();
		}
		set
		{
			this.PositionProperty.SetValue(value, false);
		}
	}

	public Property<int> NotificationsProperty
	{
		get
		{
			return this._privateNotificationsProperty;
		}
	}

	public int Notifications
	{
		get
		{
			return this.NotificationsProperty.GetValue();
		}
		set
		{
			this.NotificationsProperty.SetValue(value, false);
		}
	}

	/// <summary>
	/// The badge is 1 only when the hero is locked, needs no rank, and the unlocker requires no
	/// goblet; otherwise it is 0. This reads _hero, so it needs a context built with a hero.
	/// </summary>
	public void CheckNotification()
	{
		this.Notifications = 0;
        this.Notifications = (this._hero.Unlocked || this._hero.NeedRankForUnlock || this._heroSelector.HeroUnlocker.GobletRequired) ? 0 : 1;
	}

	/// <summary>
	/// Detaches the handler that the constructor attached.
	/// </summary>
	public void Dispose()
	{
		PositionProperty.OnChange -= positionProperty_OnChange;
	}
}
