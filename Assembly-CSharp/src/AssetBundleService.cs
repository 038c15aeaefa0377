using UnityEngine;

/// <summary>
/// Loads assets by bundle and name; bundles are simulated by Resources folders named after them.
/// </summary>
public class AssetBundleService
{
    private static AssetBundleService _instance;

    public static AssetBundleService Instance
    {
        get { return _instance ?? (_instance = new AssetBundleService()); }
    }

    /// <summary>
    /// Returns null when the asset is missing.
    /// </summary>
    public T LoadAsset<T>(string assetBundle, string assetName) where T : Object
    {
        return Resources.Load(assetBundle + "/" + assetName, typeof(T)) as T;
    }
}
