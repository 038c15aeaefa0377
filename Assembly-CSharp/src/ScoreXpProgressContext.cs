/*
 * Drives a bound XP bar between two user levels. Configure stores the before and after levels and
 * shows the before one. Each UpdateXp call then adds one XP to the before level and refreshes the
 * slider and the two shield names, until that XP reaches the after level's XP. The slider and
 * shields are always read from _previousUserLevel, so the display follows that object as it is
 * advanced.
 */
using EZData;
using SimpleLogger;
using UnityClient.Entities.UserInfo;

public class ScoreXpProgressContext : Context {
	private const float MAX_SLIDER_VALUE = 100f;

	private IUserLevel _previousUserLevel;
	private IUserLevel _currentUserLevel;
	private bool _levelUpgraded;

	readonly Property<float> _privateXpSliderProperty = new Property<float> ();
	readonly Property<string> _privateShieldLeftProperty = new Property<string> ();
	readonly Property<string> _privateShieldRightProperty = new Property<string> ();

	public ScoreXpProgressContext () {}

	public void Configure (IUserLevel previousUserLevel, IUserLevel currentUserLevel) {
		_previousUserLevel = previousUserLevel;
		_currentUserLevel = currentUserLevel;
		InitLevel (_previousUserLevel);

		Logger.Log ("_previousUserLevel.Level = " + _previousUserLevel.Level + ", _currentUserLevel.Level = " + _currentUserLevel.Level);
		Logger.Log (" _currentUserLevel.BeginXPForCurrentLevel = " + _currentUserLevel.BeginXPForCurrentLevel + ",  _currentUserLevel.EndXPForCurrentLevel " + _currentUserLevel.EndXPForCurrentLevel);
	}

	/// <summary>
	/// Reuses _previousUserLevel from an earlier two-argument call, so that call must come first.
	/// </summary>
	public void Configure (IUserLevel currentUserLevel) {
		_currentUserLevel = currentUserLevel;
		InitLevel (_previousUserLevel);
	}

	public Property<float> XpSliderProperty {
		get { return _privateXpSliderProperty; }
	}

	public float XpSlider {
		get {
			return XpSliderProperty.GetValue ();
		}
		set {
			XpSliderProperty.SetValue (value, false);
		}
	}

	public Property<string> ShieldLeftProperty {
		get { return _privateShieldLeftProperty; }
	}

	public string ShieldLeft {
		get {
			return ShieldLeftProperty.GetValue ();
		}
		set {
			ShieldLeftProperty.SetValue (value, false);
		}
	}

	public Property<string> ShieldRightProperty {
		get { return _privateShieldRightProperty; }
	}

	public string ShieldRight {
		get {
			return ShieldRightProperty.GetValue ();
		}
		set {
			ShieldRightProperty.SetValue (value, false);
		}
	}

	/// <summary>
	/// Level 4 yields "lvl_shield_4" on the left and "lvl_shield_5" on the right, bracketing the
	/// bar.
	/// </summary>
	private void InitLevel (IUserLevel userLevel) {
		XpSlider = _previousUserLevel.LevelProgress;
		ShieldLeft = "lvl_shield_" + _previousUserLevel.Level;
		ShieldRight = "lvl_shield_" + (_previousUserLevel.Level+1);
	}

	public void UpdateXp () {
		if (ProgressFinished) {
			return;
		}
		_previousUserLevel.Xp += 1;
		InitLevel (_previousUserLevel);
	}

	/// <summary>
	/// With previous XP 120 and current XP 125, five UpdateXp calls are needed before this turns
	/// true; after that, further calls do nothing.
	/// </summary>
	public bool ProgressFinished {
		get { return _previousUserLevel.Xp >= _currentUserLevel.Xp; }
	}
}
