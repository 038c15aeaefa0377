/*
 * Data-binding context for the splash screen. Info text, loading percent, screen offset, screen
 * width and tip text are each held in an EZData Property for UI bindings. Each also has a plain
 * property that reads and writes through that Property.
 */
using System;
using EZData;
using UnityEngine;

public class SplashContext : Context
{
	/// <summary>
	/// Readonly, so the Property objects the UI binds to stay the same for the context's lifetime;
	/// values change only through SetValue.
	/// </summary>
	private readonly Property<string> _privateInfoProperty = new Property<string>();
	private readonly Property<Int32> _privateLoadingProgressProperty = new Property<Int32>();
	private readonly Property<Vector3> _privateScreenProperty = new Property<Vector3>();
	private readonly Property<Int32> _privateScreenWidthProperty = new Property<Int32>();
	private readonly Property<string> _privateTipsProperty = new Property<string>();
	
	public Property<string> InfoProperty { get { return _privateInfoProperty; } }
	public string Info { get { return InfoProperty.GetValue(); } set { InfoProperty.SetValue(value); } }
	
	public Property<Int32> LoadingProgressProperty { get { return _privateLoadingProgressProperty; } }
	public Int32 LoadingProgress { get { return LoadingProgressProperty.GetValue(); } set { LoadingProgressProperty.SetValue(value); } }
	
	public Property<Vector3> ScreenProperty { get { return _privateScreenProperty; } }
	public Vector3 Screen { get { return ScreenProperty.GetValue(); } set { ScreenProperty.SetValue(value); } }
	
	public Property<Int32> ScreenWidthProperty { get { return _privateScreenWidthProperty; } }
	public Int32 ScreenWidth { get { return ScreenWidthProperty.GetValue(); } set { ScreenWidthProperty.SetValue(value); } }
	
	public Property<string> TipsProperty { get { return _privateTipsProperty; } }
	public string Tips { get { return TipsProperty.GetValue(); } set { TipsProperty.SetValue(value); } }
}
