// Stand-in for the engine's UnityEngine.SceneManagement: loads run the host's scene builders at the start of the next frame.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    /// <summary>
    /// This stub's Scene holds only name and buildIndex, while Unity's also gives path, load state
    /// and root objects.
    /// </summary>
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return new Scene { name = EngineHost.ActiveScene, buildIndex = EngineHost.SceneBuildIndex(EngineHost.ActiveScene) };
        }

        public static void LoadScene(string sceneName)
        {
            EngineHost.LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return EngineHost.LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return EngineHost.LoadScene(sceneName, mode);
        }
    }
}
