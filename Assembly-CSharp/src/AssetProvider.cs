/*
 * Ninject provider that builds a TestableGameObject for an injection target marked with Asset. It
 * loads the named asset through AssetBundleService, instantiates a copy and wraps it in
 * UnityGameObject.
 */
using UnityEngine;

using Ninject.Activation;
using Uniject;
using Uniject.Impl;

public class AssetProvider : Provider<TestableGameObject>
{
    protected override TestableGameObject CreateInstance(IContext context)
    {
        // The target must carry an Asset attribute, since element 0 is read without a length
        // check.
        Asset constantsAttribute = (Asset)context.Request.Target.GetCustomAttributes(typeof(Asset), false)[0];

        var original = AssetBundleService.Instance.LoadAsset<Object>(constantsAttribute.AssetBundle, constantsAttribute.AssetName);

        if (original == null)
        {
            Debug.LogError("Loaded asset is null. path: " + constantsAttribute.AssetName);
        }

        var instantiatedAsGameObject = (GameObject)Object.Instantiate(original);

        var wrapper = new UnityGameObject(instantiatedAsGameObject);

        return wrapper;
    }
}
