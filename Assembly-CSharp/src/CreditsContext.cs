using System;
using EZData;
using UnityEngine;
using UniRx;
using QuaneRel.Socials;

/// <summary>
/// Credits panel. Opening it submits an achievement.
/// </summary>
public class CreditsContext : Context, IDisposable {

	private readonly GCManager _gcManager;

	private IDisposable _animDisposable = Disposable.Empty;

	private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
	public Property<bool> VisibleProperty
	{
		get { return _privateVisibleProperty; }
	}
	public bool Visible
	{
		get { return VisibleProperty.GetValue(); }
		set { VisibleProperty.SetValue(value); }
	}

	public CreditsContext(GCManager gcManager)
	{
		_gcManager = gcManager;
	}

	public void Show()
	{
		// Every Show submits the achievement at 100. Its id is the bundle identifier plus
		// ".curiosity".
		_gcManager.SubmitAchievement(Application.bundleIdentifier + ".curiosity", 100);
		Visible = true;
	}

	public void Hide()
	{
		Visible = false;
	}

	public void Dispose()
	{
		// Starts as Disposable.Empty, so disposing works even if nothing was ever assigned.
		_animDisposable.Dispose();
	}
}
