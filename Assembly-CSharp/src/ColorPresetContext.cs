/*
 * Represents one color preset whose look follows its bound Position. Each time the position
 * changes, the preset grows and brightens as its x nears 0, and it resets to dark at normal size
 * once x leaves the central band. The icon is loaded from Resources by hero class and preset id.
 * Select hands the preset to the owning SelectColorContext. The constructor needs the selector's
 * current hero, and Dispose detaches the position handler.
 */
using System;
using EZData;
using QuaneRel.Db.Model.Entities.Static;
using UnityEngine;
using Object = UnityEngine.Object;

public class ColorPresetContext : Context, IDisposable
{
	private bool selected;
	private Color dark = new Color(0.4f, 0.4f, 0.4f);

	public ColorPresetContext(CharacterColorPreset preset, SelectColorContext selectColorContext)
	{
		Preset = preset;
		SelectColorContext = selectColorContext;
		Color = dark;
		Scale = Vector3.one;

        OnHeroSelected(selectColorContext.HeroSelector.CurrentHero.Name.ToLower());

        PositionProperty.OnChange += positionProperty_OnChange;
	}

    private SelectColorContext SelectColorContext { get; set; }

	public CharacterColorPreset Preset { get; private set; }

	void positionProperty_OnChange()
	{
		// The band reaches 0.3 on each side of 0 when the screen is exactly 960 pixels wide, and
		// 0.35 otherwise.
		float borderLeftRight = Screen.width != 960 ? 0.35f : 0.3f;

		if (Mathf.Abs(Position.x) < borderLeftRight)
		{
			// With a band of 0.35 and x = 0.175, n is 0.5, so the scale is 1.15 - 0.15 * 0.5 =
			// 1.075 and the color lies halfway between white and dark. At x = 0 the preset is
			// white at scale 1.15.
			var n = Mathf.Abs(Position.x) / borderLeftRight;

			Scale = Vector3.one*(1.15f-0.15f*Mathf.Abs(Position.x)/borderLeftRight);

			Color = Color.Lerp(
				UnityEngine.Color.white,
				dark,
				n
				);

			if (!selected)
			{
				selected = true;
			}
		}
		else
		{
			// The reset runs once on leaving the band, and the selected flag keeps later moves
			// outside it from rewriting Scale and Color.
			if (selected)
			{
				selected = false;

				Scale = Vector3.one;
				Color = dark;
			}
		}
	}

	public void Select()
	{
		SelectColorContext.SelectColorPreset(Preset);
	}

	public void OnHeroSelected(string className)
	{
		var path = "UI/color_preset_buttons/" +className+"_preset_" + Preset.Id;

        Icon = (Texture2D) Resources.Load(path, typeof(Texture2D));

        // A missing texture for a class falls back to the "warrior" texture for the same preset
        // id. The class check stops after that one retry, leaving Icon null if that texture is
        // missing too.
        if (Icon == null && className != "warrior")
        {
            OnHeroSelected("warrior");
        }
	}

	#region Properties

	public Property<Texture2D> IconProperty { get; } = new Property<Texture2D>();

	public Texture2D Icon
	{
		get { return IconProperty.GetValue(); }
		set { IconProperty.SetValue(value); }
	}

	public Property<Vector3> ScaleProperty { get; } = new Property<Vector3>();

	public Vector3 Scale
	{
		get { return ScaleProperty.GetValue(); }
		set { ScaleProperty.SetValue(value); }
	}

	public Property<Vector3> PositionProperty { get; } = new Property<Vector3>();

	public Vector3 Position
	{
		get { return PositionProperty.GetValue(); }
		set { PositionProperty.SetValue(value); }
	}

	public Property<Color> ColorProperty { get; } = new Property<Color>();

	public Color Color
	{
		get { return ColorProperty.GetValue(); }
		set { ColorProperty.SetValue(value); }
	}

    #endregion

    public void Dispose()
    {
        PositionProperty.OnChange -= positionProperty_OnChange;
    }
}
