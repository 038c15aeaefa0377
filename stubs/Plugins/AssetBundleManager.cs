// Stand-in for the engine's AssetBundleManager sample: the asset load operation that the game's simulation derives from.
namespace AssetBundles
{
    public abstract class AssetBundleLoadAssetOperation
    {
        public abstract T GetAsset<T>() where T : UnityEngine.Object;

        /// <summary>
        /// Advances the load; false once there is nothing more to do.
        /// </summary>
        public abstract bool Update();

        public abstract bool IsDone();

        public abstract float Progress();

        public abstract string Error();
    }
}
