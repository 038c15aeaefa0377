/*
 * Plain bindable holder for the user's level, level progress and a VFX visibility value. It has no
 * logic: callers set the properties and the EZData bindings read them.
 */
using System;
using EZData;

public class UserLevelContext : EZData.Context 
{
	readonly Property<Int32> _privateLevelProperty = new Property<Int32>();
    /// <summary>
    /// A float rather than a bool; it backs VisibleVfx.
    /// </summary>
    readonly Property<float> _privateVisibleVfx = new Property<float>();
    readonly Property<float> _privateLevelProgressProperty = new Property<float>();

	public UserLevelContext() 
	{

	}

	public Property<Int32> LevelProperty
	{
		get { return _privateLevelProperty; }
	}

	public Int32 Level
	{
		get { return LevelProperty.GetValue(); }
		set { LevelProperty.SetValue(value); }
	}

    public Property<float> VisibleVfxProperty
    {
        get { return _privateVisibleVfx; }
    }

    public float VisibleVfx
    {
        get { return VisibleVfxProperty.GetValue(); }
        set { VisibleVfxProperty.SetValue(value); }
    }

    public Property<float> LevelProgressProperty
    {
        get { return _privateLevelProgressProperty; }
    }

    public float LevelProgress
    {
        get { return LevelProgressProperty.GetValue(); }
        set { LevelProgressProperty.SetValue(value); }
    }
}
