using System;
using UnityEngine;

namespace UnityClient.UI
{
    /// <summary>
    /// A menu window placed in the scene; the windows handler shows and closes it, and reports
    /// each change so the bound panel follows.
    /// </summary>
    public class Window : MonoBehaviour, IWindow
    {
        public WindowType Type;

        /// <summary>
        /// The menu blurs the camera while a window asking for it is visible.
        /// </summary>
        public bool BlurEffectActive;

        private IWindowsHandler _windowsHandler;

        public bool Visible { get; set; }

        public IWindow[] PreviousWindows { get; set; }

        public bool IsInstatiated { get; set; }

        public void SetWindowsHandler(IWindowsHandler windowsHandler)
        {
            _windowsHandler = windowsHandler;
            IsInstatiated = true;
            _windowsHandler.RegisterWindow(this);
        }

        public void OpenPreviousWindows()
        {
            if (PreviousWindows == null)
            {
                return;
            }
            foreach (var window in PreviousWindows)
            {
                window.Show();
            }
        }

        public void Show()
        {
            Visible = true;
            _windowsHandler.UpdateWindow(this);
        }

        /// <summary>
        /// unloadPanel, if given, gets this window's object to unload it.
        /// </summary>
        public void Close(Action<GameObject> unloadPanel = null)
        {
            Visible = false;
            _windowsHandler.UpdateWindow(this);
            if (unloadPanel != null)
            {
                IsInstatiated = false;
                unloadPanel(gameObject);
            }
        }
    }
}
