/*
 * View model for the connection splash: a texture, a status text and a visibility flag. Each plain
 * property reads and writes through its EZData Property, so bound views update whenever code
 * assigns it.
 */
using EZData;
using UnityEngine;

public class ConnectionSplashContext
{
    private readonly Property<Texture2D> _privateSplashProperty = new Property<Texture2D>();
    public Property<Texture2D> SplashProperty { get { return _privateSplashProperty; } }

    public Texture2D Splash
    {
        get { return SplashProperty.GetValue(); }
        set { SplashProperty.SetValue(value); }
    }

    private readonly Property<string> _privateStatusProperty = new Property<string>();
    public Property<string> StatusProperty { get { return _privateStatusProperty; } }

    public string Status
    {
        get { return StatusProperty.GetValue(); }
        set { StatusProperty.SetValue(value); }
    }

    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
    public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }

    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set { VisibleProperty.SetValue(value); }
    }
}
