// Stand-in for NData's NguiColorBinding: gives the view's graphic the colour that Path names, a
// Color or a hex string such as "FF8000" or "#FF8000CC".
using System.Globalization;
using EZData;
using UnityEngine;
using UnityEngine.UI;

public class NguiColorBinding : NguiBinding
{
    private Graphic _graphic;
    private Property<Color> _color;
    private Property<string> _hex;

    public override void Awake()
    {
        base.Awake();
        _graphic = GetComponent<Graphic>();
    }

    protected override void Bind()
    {
        base.Bind();
        var context = GetContext(Path);
        if (context == null)
        {
            return;
        }
        _color = context.FindProperty<Color>(Path, this);
        _hex = context.FindProperty<string>(Path, this);
        if (_color != null) _color.OnChange += OnChange;
        if (_hex != null) _hex.OnChange += OnChange;
    }

    protected override void Unbind()
    {
        if (_color != null) _color.OnChange -= OnChange;
        if (_hex != null) _hex.OnChange -= OnChange;
        _color = null;
        _hex = null;
        base.Unbind();
    }

    protected override void OnChange()
    {
        base.OnChange();
        Color color;
        if (_color != null)
        {
            color = _color.GetValue();
        }
        else if (_hex == null || !HexToColor(_hex.GetValue(), out color))
        {
            return;
        }
        if (_graphic != null)
        {
            _graphic.color = color;
        }
    }

    /// <summary>
    /// RRGGBB or RRGGBBAA, with or without a leading '#'.
    /// </summary>
    protected bool HexToColor(string hex, out Color color)
    {
        color = Color.white;
        uint value;
        if (hex == null)
        {
            return false;
        }
        hex = hex.TrimStart('#');
        if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
        {
            return false;
        }
        if (hex.Length == 6)
        {
            value = (value << 8) | 0xFF;
        }
        color = new Color((value >> 24) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
        return true;
    }
}
