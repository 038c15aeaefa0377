using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using QuaneRel.InGame;
using UnityEngine;

/// <summary>
/// Settings of the Ninject modules, read from the JSON text asset "ModulesData/&lt;module&gt;":
/// an object per target type holding its values by name. Configure picks the module the values
/// are read from; a missing asset or value gives the caller's default.
/// </summary>
public class DataLoader
{
    private const string DATA_FOLDER = "ModulesData/";

    private static DataLoader _instance;

    private readonly Dictionary<string, Dictionary<string, Dictionary<string, string>>> _modules =
        new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
    private Dictionary<string, Dictionary<string, string>> _current;

    public static DataLoader Instance
    {
        get { return _instance ?? (_instance = new DataLoader()); }
    }

    public DataLoader Configure<TModule>()
    {
        var name = typeof(TModule).Name;
        if (!_modules.TryGetValue(name, out _current))
        {
            var asset = Resources.Load(DATA_FOLDER + name) as TextAsset;
            _current = asset == null
                ? new Dictionary<string, Dictionary<string, string>>()
                : JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(asset.text);
            _modules.Add(name, _current);
        }
        return this;
    }

    public float GetFloatValue<T>(string key, float defaultValue)
    {
        var value = GetStringValue<T>(key);
        return value == null ? defaultValue : float.Parse(value, CultureInfo.InvariantCulture);
    }

    public int GetIntValue<T>(string key, int defaultValue)
    {
        var value = GetStringValue<T>(key);
        return value == null ? defaultValue : int.Parse(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Returns null when the value is missing.
    /// </summary>
    public string GetStringValue<T>(string key)
    {
        Dictionary<string, string> values;
        string value;
        return _current != null && _current.TryGetValue(typeof(T).Name, out values) && values.TryGetValue(key, out value)
            ? value
            : null;
    }

    /// <summary>
    /// The value is "x,y,z,rotationX,rotationY,rotationZ"; a missing one gives the default.
    /// </summary>
    public TransformData GetTransformDataValue<T>(string key)
    {
        var value = GetStringValue<T>(key);
        if (value == null)
        {
            return default(TransformData);
        }
        var parts = value.Split(',');
        var numbers = new float[6];
        for (int i = 0; i < numbers.Length; i++)
        {
            numbers[i] = float.Parse(parts[i], CultureInfo.InvariantCulture);
        }
        return new TransformData(numbers[0], numbers[1], numbers[2], numbers[3], numbers[4], numbers[5]);
    }
}
