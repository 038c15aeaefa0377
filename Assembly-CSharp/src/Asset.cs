/*
 * Field attribute holding the asset bundle and asset name that AssetProvider loads for an injected
 * field.
 */
using System;

[AttributeUsage(AttributeTargets.Field)]
public class Asset : Attribute
{
    public Asset(string assetBundle, string assetName)
    {
        this.AssetBundle = assetBundle;
        this.AssetName = assetName;
    }

    public string AssetBundle { get; private set; }

    public string AssetName { get; private set; }
}
