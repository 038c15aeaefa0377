/*
 * Binds Path to either a Color or a hex string property. It pushes the resulting colour into the
 * Gradient on the same object as its bottom colour, so the top colour is left alone.
 */
using System;
using EZData;
using UnityEngine;

[Serializable]
[AddComponentMenu("NGUI/NData/Gradient Binding")]
public class NguiGradientBinding : NguiColorBinding
{
    private Gradient _gradient;
    private Property<string> _hexProperty;
    private Property<Color> _colorProperty;

    public override void Awake()
    {
        base.Awake();
        _gradient = GetComponent<Gradient>();
    }

    protected override void Unbind()
    {
        if (_hexProperty != null)
        {
            _hexProperty.OnChange -= OnChange;
            _hexProperty = null;
        }
        if (_colorProperty != null)
        {
            _colorProperty.OnChange -= OnChange;
            _colorProperty = null;
        }
    }

    protected override void Bind()
    {
        var context = GetContext(Path);
        if (context == null)
        {
            Debug.LogWarning("NguiGradientBinding.UpdateBinding - context is null");
            return;
        }
        // Both types are looked up, and either or both may be found.
        _hexProperty = context.FindProperty<string>(Path, this);
        _colorProperty = context.FindProperty<Color>(Path, this);
        if (_hexProperty != null)
        {
            _hexProperty.OnChange += OnChange;
        }
        if (_colorProperty != null)
        {
            _colorProperty.OnChange += OnChange;
        }
        // Pushes the current value once, so the gradient matches before any change event arrives.
        OnChange();
    }

    protected override void OnChange()
    {
        var color = Color.white;
        // A Color property wins over a hex one. If neither was found, the bottom colour becomes
        // white.
        if (_colorProperty != null)
        {
            color = _colorProperty.GetValue();
        }
        else if (_hexProperty != null)
        {
            if (!HexToColor(_hexProperty.GetValue(), out color))
            {
                // A hex string that cannot be parsed leaves the gradient as it was.
                return;
            }
        }
           
        if (_gradient != null)
        {
            _gradient.SetBottomColor(color);
        }
    }
}
