// Stand-in for the localization plugin (Language, LanguageCode): strings looked up in the current
// language's sheets, each a TextAsset loaded through Resources from "Languages/<CODE>/<sheet>" with
// one "KEY=text" a line ("\n" in a text stands for a line break). The countries are the sheet
// "countries", one "code=name" a line.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum LanguageCode
{
    EN,
    RU
}

public static class Language
{
    public class CountryInfo
    {
        public string code;
        public string name;
    }

    private const string DefaultSheet = "localization";
    private const string CountriesSheet = "countries";

    private static readonly Dictionary<string, Dictionary<string, string>> _sheets = new Dictionary<string, Dictionary<string, string>>();
    private static LanguageCode _current = LanguageCode.EN;

    public static void Init()
    {
        _sheets.Clear();
    }

    public static void SwitchLanguage(LanguageCode code)
    {
        _current = code;
        _sheets.Clear();
    }

    public static string Get(string key)
    {
        return Get(key, DefaultSheet);
    }

    /// <summary>
    /// A key the sheet lacks comes back as it is.
    /// </summary>
    public static string Get(string key, string sheetName)
    {
        string text;
        return Sheet(sheetName).TryGetValue(key, out text) ? text : key;
    }

    public static bool Has(string key, string sheetName)
    {
        return Sheet(sheetName).ContainsKey(key);
    }

    public static IEnumerable<CountryInfo> GetCountries()
    {
        return Sheet(CountriesSheet).Select(pair => new CountryInfo { code = pair.Key, name = pair.Value });
    }

    public static CountryInfo GetCountry(string code)
    {
        return GetCountries().FirstOrDefault(c => string.Equals(c.code, code, StringComparison.OrdinalIgnoreCase));
    }

    private static Dictionary<string, string> Sheet(string sheet)
    {
        Dictionary<string, string> texts;
        if (_sheets.TryGetValue(sheet, out texts))
        {
            return texts;
        }
        texts = new Dictionary<string, string>();
        var asset = Resources.Load<TextAsset>("Languages/" + _current + "/" + sheet);
        if (asset != null && asset.text != null)
        {
            foreach (var line in asset.text.Split('\n'))
            {
                var eq = line.IndexOf('=');
                if (eq > 0)
                {
                    texts[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).TrimEnd('\r').Replace("\\n", "\n");
                }
            }
        }
        _sheets[sheet] = texts;
        return texts;
    }
}
