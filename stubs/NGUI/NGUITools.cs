// Stand-in for NGUI's static helpers (NGUITools, NGUIText, RealTime).
using System.Text.RegularExpressions;
using UnityEngine;

public static class NGUITools
{
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        for (var t = go == null ? null : go.transform; t != null; t = t.parent)
        {
            var found = t.GetComponent<T>();
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }
}

public static class NGUIText
{
    private static readonly Regex Symbols = new Regex(@"\[(?:[0-9a-fA-F]{6}|[0-9a-fA-F]{8}|-|/?[bisuc]|/?sub|/?sup|/?url(?:=[^\]]*)?)\]");

    /// <summary>
    /// The text without its colour and style markup ([ff0000], [-], [b], [url=...]...).
    /// </summary>
    public static string StripSymbols(string text)
    {
        return text == null ? null : Symbols.Replace(text, string.Empty);
    }
}

public static class RealTime
{
    public static float time
    {
        get { return Time.realtimeSinceStartup; }
    }
}
