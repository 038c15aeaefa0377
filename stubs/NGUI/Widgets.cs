// Stand-in for NGUI's widgets: plain state holders, as nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIWidgetContainer : MonoBehaviour
{
}

public class UIWidget : UIWidgetContainer
{
    public Color color = Color.white;
    public int width;
    public int height;

    public float alpha
    {
        get { return color.a; }
        set { color.a = value; }
    }
}

public class UILabel : UIWidget
{
    public string text;
    public int maxLineCount;
}

public class UISprite : UIWidget
{
    public string spriteName;
}

public class UITexture : UIWidget
{
    public Texture mainTexture;

    /// <summary>
    /// Sizes the widget to its texture.
    /// </summary>
    public void MakePixelPerfect()
    {
        if (mainTexture != null)
        {
            width = mainTexture.width;
            height = mainTexture.height;
        }
    }
}

public class UISlider : UIWidget
{
    public float value;
}

public class UIInput : UIWidgetContainer
{
    public string value = string.Empty;
    public bool isSelected;

    public UILabel label
    {
        get { return GetComponentInChildren<UILabel>(); }
    }
}

public class UITextList : UIWidgetContainer
{
    public readonly List<string> paragraphs = new List<string>();

    public void Add(string text)
    {
        paragraphs.Add(text);
    }
}

/// <summary>
/// Floating texts over a unit; nothing is drawn, so nothing is kept.
/// </summary>
public class HUDText : UIWidgetContainer
{
    public void Add(object obj, Color c, float stayDuration)
    {
    }
}

public class UIDragObject : UIWidgetContainer
{
    public Transform target;
}
