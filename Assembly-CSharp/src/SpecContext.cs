/*
 * Holds the bindable display state for one spec bar. SetData takes current, next, min and max
 * values plus a modifier. From them it derives percentages of the maximum, visibility flags, a
 * total figure with its formatted text, and a delta label with a scale. Each value lives in an
 * EZData.Property that is exposed both as the property object and as a plain accessor, so a bound
 * view sees what SetData writes. The percentage helpers divide by _min + _diff, which only SetData
 * stores, so SetData must run before them.
 */
using UnityEngine;

public class SpecContext : EZData.Context
{
	/// <summary>
	/// Tag strings that SetData passes as the color argument of SetSliderIncrease and SetUserSpec.
	/// </summary>
	public const string LABEL_LEVEL_INC = "[00FF00]";
	public const string LABEL_LEVEL_DEC = "[FF0000]";
	public const string LABEL_LEVEL_NOT_CHANGED = "[FFFFFF]";

	public const char UP_ARROW = '▲';
	public const char DOWN_ARROW = '▼';

	/// <summary>
	/// Divisor for GetSpecLevel and modulus for SetSliderDecrease; with 30, a spec of 75 gives
	/// level 2 and a remainder of 15.
	/// </summary>
	public const int LEVEL_INDEX = 30;

	public SpecContext ()
	{
		// All three bars start visible. SetData hides both change bars only when current equals
		// next, and SetSliderIncrease hides only the decrease bar.
		ValueVisible = true;
		ValueDecVisible = true;
		ValueIncVisible = true;
	}

	/// <summary>
	/// _min + _diff rebuilds maxSpec, which is the 100% reference for every percentage this class
	/// computes.
	/// </summary>
	private float _diff;
	private float _min;

	/// <summary>
	/// The same pattern repeats for every bindable value: a readonly Property field, a getter for
	/// binding to the property object, and a plain accessor that reads and writes through it.
	/// </summary>
	private readonly EZData.Property<float> _privateVfxAlphaValueProperty = new EZData.Property<float>();
	public EZData.Property<float> VfxAlphaValueProperty {
		get {
			return this._privateVfxAlphaValueProperty;
		}
	}

	public float VfxAlphaValue {
		get {
			return this.VfxAlphaValueProperty.GetValue();
		}
		set {
			this.VfxAlphaValueProperty.SetValue(value, false);
		}
	}

	private readonly EZData.Property<bool> _privateVfxProgressbarEnabledProperty = new EZData.Property<bool>();
	public EZData.Property<bool> VfxProgressbarEnabledProperty {
		get {
			return this._privateVfxProgressbarEnabledProperty;
		}
	}

	public bool VfxProgressbarEnabled {
		get {
			return this.VfxProgressbarEnabledProperty.GetValue();
		}
		set {
			this.VfxProgressbarEnabledProperty.SetValue(value, false);
		}
	}


	private readonly EZData.Property<float> _privateValueProperty = new EZData.Property<float>();
	public EZData.Property<float> ValueProperty {
		get {
			return this._privateValueProperty;
		}
	}

	public float Value {
		get {
			return this.ValueProperty.GetValue();
		}
		set {
			this.ValueProperty.SetValue(value, false);
		}
	}

	private readonly EZData.Property<bool> _privateValueVisibleProperty = new EZData.Property<bool>();
	public EZData.Property<bool> ValueVisibleProperty {
		get {
			return this._privateValueVisibleProperty;
		}
	}

	public bool ValueVisible {
		get {
			return this.ValueVisibleProperty.GetValue();
		}
		set {
			this.ValueVisibleProperty.SetValue(value, false);
		}
	}

	private readonly EZData.Property<float> _privateValueIncProperty = new EZData.Property<float>();
	public EZData.Property<float> ValueIncProperty {
		get {
			return this._privateValueIncProperty;
		}
	}

	public float ValueInc {
		get {
			return this.ValueIncProperty.GetValue();
		}
		set {
			this.ValueIncProperty.SetValue(value, false);
		}
	}

	private readonly EZData.Property<bool> _privateValueIncVisibleProperty = new EZData.Property<bool>();
	public EZData.Property<bool> ValueIncVisibleProperty {
		get {
			return this._privateValueIncVisibleProperty;
		}
	}

	public bool ValueIncVisible {
		get {
			return this.ValueIncVisibleProperty.GetValue();
		}
		set {
			this.ValueIncVisibleProperty.SetValue(value, false);
		}
	}

	private readonly EZData.Property<float> _privateValueDecProperty = new EZData.Property<float>();
	public EZData.Property<float> ValueDecProperty {
		get {
			return this._privateValueDecProperty;
		}
	}

	public float ValueDec {
		get {
			return this.ValueDecProperty.GetValue();
		}
		set {
			this.ValueDecProperty.SetValue(value, false);
		}
	}

	private readonly EZData.Property<bool> _privateValueDecVisibleProperty = new EZData.Property<bool>();
	public EZData.Property<bool> ValueDecVisibleProperty {
		get {
			return this._privateValueDecVisibleProperty;
		}
	}

	public bool ValueDecVisible {
		get {
			return this.ValueDecVisibleProperty.GetValue();
		}
		set {
			this.ValueDecVisibleProperty.SetValue(value, false);
		}
	}

	private readonly EZData.Property<string> _privateLevelProperty = new EZData.Property<string>();
	public EZData.Property<string> LevelProperty {
		get {
			return this._privateLevelProperty;
		}
	}

	public string Level {
		get {
			return this.LevelProperty.GetValue();
		}
		set {
			this.LevelProperty.SetValue(value, false);
		}
	}

	private readonly EZData.Property<int> _privateMaxAmountProperty = new EZData.Property<int>();
	public EZData.Property<int> MaxAmountProperty {
		get {
			return this._privateMaxAmountProperty;
		}
	}

	public int MaxAmount {
		get {
			return this.MaxAmountProperty.GetValue();
		}
		set {
			this.MaxAmountProperty.SetValue(value, false);
		}
	}

	private readonly EZData.Property<bool> _privatMaxAmountBoldProperty = new EZData.Property<bool>();
	public EZData.Property<bool> MaxAmountBoldProperty {
		get {
			return this._privatMaxAmountBoldProperty;
		}
	}

	public bool MaxAmountBold {
		get {
			return this.MaxAmountBoldProperty.GetValue();
		}
		set {
			this.MaxAmountBoldProperty.SetValue(value, false);
		}
	}

	private readonly EZData.Property<float> _privateTotalAmountProperty = new EZData.Property<float>();
	public EZData.Property<float> TotalAmountProperty {
		get {
			return this._privateTotalAmountProperty;
		}
	}

	public float TotalAmount {
		get {
			return this.TotalAmountProperty.GetValue();
		}
		set {
			this.TotalAmountProperty.SetValue(value, false);
		}
	}

	private readonly EZData.Property<string> _privateTotalAmountDisplayProperty = new EZData.Property<string>();
	public EZData.Property<string> TotalAmountDisplayProperty {
		get {
			return this._privateTotalAmountDisplayProperty;
		}
	}

	public string TotalAmountDisplay {
		get {
			return this.TotalAmountDisplayProperty.GetValue();
		}
		set {
			this.TotalAmountDisplayProperty.SetValue(value, false);
		}
	}
	private readonly EZData.Property<string> _privateTotalAmountDeltaProperty = new EZData.Property<string>();
	public EZData.Property<string> TotalAmountDeltaProperty {
		get {
			return this._privateTotalAmountDeltaProperty;
		}
	}

	public string TotalAmountDelta {
		get {
			return this.TotalAmountDeltaProperty.GetValue();
		}
		set {
			this.TotalAmountDeltaProperty.SetValue(value, false);
		}
	}

	private readonly EZData.Property<UnityEngine.Vector3> _privateTotalAmountScaleProperty = new EZData.Property<UnityEngine.Vector3>();
	public EZData.Property<UnityEngine.Vector3> TotalAmountScaleProperty {
		get {
			return this._privateTotalAmountScaleProperty;
		}
	}

	public UnityEngine.Vector3 TotalAmountScale {
		get {
			return this.TotalAmountScaleProperty.GetValue();
		}
		set {
			this.TotalAmountScaleProperty.SetValue(value, false);
		}
	}

	public void SetData(float currentSpec, float nextSpec, float minSpec, float maxSpec, float deltaModifier)
	{
		// Stored before any percentage is computed, because the helper methods read them.
		_min = minSpec;
		_diff = maxSpec - minSpec;

		// The bold flag is reset on every call, so SetData alone never leaves the maximum bold.
		MaxAmount = Mathf.RoundToInt(maxSpec);
		MaxAmountBold = false;

		// When current exceeds next, neither branch runs, so the Inc/Dec visibility flags keep
		// whatever earlier calls or the constructor left. Example: current 40, next 55, max 100
		// gives ValueInc 55 with the decrease bar hidden.
		if (currentSpec < nextSpec) {
			SetSliderIncrease(nextSpec, SpecContext.LABEL_LEVEL_INC);
		} else if (currentSpec == nextSpec) {
			ValueIncVisible = false;
			ValueDecVisible = false;
		}

		// Value is the current spec as a rounded percentage of the maximum, so 40 of 100 gives 40
		// and 20 of 80 gives 25. The delta text is cleared next so that the branch below fully
		// decides it.
		SetUserSpec(currentSpec, SpecContext.LABEL_LEVEL_NOT_CHANGED);
		SetUserDelta(0, 0);

		// At the maximum, the delta label stays empty and the total shows the current value;
		// otherwise the total shows nextSpec with a delta label.
		if ((maxSpec - currentSpec) == 0) {
			SetUserDelta(0, 0);
			TotalAmount = currentSpec;
		} else {
			SetUserDelta(nextSpec - currentSpec, deltaModifier);
			TotalAmount = nextSpec;
		}

		// Only a gain is wrapped in colour and size rich-text tags; equal or lower values show the
		// plain rounded number, e.g. 55.4 becomes "55".
		TotalAmountDisplay = (currentSpec < nextSpec) ? "<color=#32FF00FF><size=16>" + Mathf.RoundToInt(TotalAmount) + "</size></color>" : Mathf.RoundToInt(TotalAmount).ToString();
	}

	int GetSpecLevel(float spec)
	{
		// The cast truncates toward zero, so 59 gives 1 and 60 gives 2.
		return (int)(spec / LEVEL_INDEX);
	}

	void SetUserSpec(float value, string color = SpecContext.LABEL_LEVEL_NOT_CHANGED)
	{
		ValueVisible = true;
		// Uses the same percent-of-max formula as SetSliderIncrease; value 30 with max 120 gives
		// 25.
		Value = Mathf.RoundToInt((value * 100) / (_min + _diff));
	}

	void SetUserDelta(float delta, float deltaModifier)
	{
		// Only whether delta is zero matters here. The sign and amount in the label come from
		// deltaModifier (0.5 gives "+50%"), and the total is drawn at 1.3 times normal scale.
		if (delta == 0) {
			TotalAmountDelta = string.Empty;
			TotalAmountScale = Vector3.one;
		} else {
			TotalAmountDelta = ((deltaModifier < 0) ? "-" : "+") + (deltaModifier * 100) + "%";
			TotalAmountScale = Vector3.one * 1.3f;
		}
	}

	void SetSliderIncrease(float value, string color = SpecContext.LABEL_LEVEL_NOT_CHANGED)
	{
		ValueIncVisible = true;
		ValueInc = Mathf.RoundToInt((value * 100) / (_min + _diff));
		// Showing an increase hides the decrease bar, so at most one change bar is shown by this
		// path.
		ValueDecVisible = false;
	}

	void SetSliderDecrease(float value, string color = SpecContext.LABEL_LEVEL_NOT_CHANGED)
	{
		ValueDecVisible = true;
		// Unlike the increase bar, this is the remainder within a level rather than a percentage,
		// so 75 gives 15.
		ValueDec = value % LEVEL_INDEX;
		ValueIncVisible = false;
	}
}
