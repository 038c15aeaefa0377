/*
 * Holds one remote buff icon's visibility in an EZData Property<bool>. The value is exposed both
 * as the property, for binding, and as a plain Visible bool. The constructor ignores its sprite
 * argument, and Update does nothing.
 */
using DG.Tweening;
using EZData;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using QuaneRel.Client;

/// <summary>
/// Manages buff icons
/// </summary>
public class RemoteBuffIcon
{
    private float timeFromStart;
    private float _blinkingTime;
    private float _blinkAfterBuffDurationPart = 0.5f;
    private float _blinkDelta = 0.2f;

    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
    
    public RemoteBuffIcon(UISprite sprite)
    {
    }

    public Property<bool> VisibleProperty
    {
        get { return _privateVisibleProperty; }
    }

    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set { VisibleProperty.SetValue(value, false); }
    }

    public void Update()
    {
    }

}
