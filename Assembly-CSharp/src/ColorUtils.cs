using System;
using UnityEngine;

/// <summary>
/// Colour helpers for the UI.
/// </summary>
public static class ColorUtils
{
    /// <summary>
    /// Reads "RRGGBB" or "RRGGBBAA", with or without a leading '#'; alpha defaults to opaque.
    /// </summary>
    public static Color HexToColor(string hex)
    {
        hex = hex.TrimStart('#');
        byte r = Convert.ToByte(hex.Substring(0, 2), 16);
        byte g = Convert.ToByte(hex.Substring(2, 2), 16);
        byte b = Convert.ToByte(hex.Substring(4, 2), 16);
        byte a = hex.Length >= 8 ? Convert.ToByte(hex.Substring(6, 2), 16) : (byte)255;
        return new Color32(r, g, b, a);
    }
}
