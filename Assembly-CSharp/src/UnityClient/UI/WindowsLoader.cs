using Ninject;
using UnityEngine;

namespace UnityClient.UI
{
    /// <summary>
    /// Loads a window that is not in the scene from the prefab "UI/Windows/&lt;type&gt;" under the
    /// root context, so it binds to the menu's contexts like the scene's windows.
    /// </summary>
    public class WindowsLoader
    {
        private const string WINDOWS_FOLDER = "UI/Windows/";

        private readonly IWindowsHandler _windowsHandler;
        private readonly Transform _root;

        public WindowsLoader(IWindowsHandler windowsHandler, Transform root, IKernel kernel)
        {
            _windowsHandler = windowsHandler;
            _root = root;
        }

        /// <summary>
        /// Returns null when there is no such prefab.
        /// </summary>
        public Window Load(WindowType type)
        {
            var prefab = Resources.Load(WINDOWS_FOLDER + type) as GameObject;
            if (prefab == null)
            {
                return null;
            }
            var instance = (GameObject)Object.Instantiate(prefab);
            instance.transform.parent = _root;
            var window = instance.GetComponent<Window>();
            window.SetWindowsHandler(_windowsHandler);
            return window;
        }
    }
}
