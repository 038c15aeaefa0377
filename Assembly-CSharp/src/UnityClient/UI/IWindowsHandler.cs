/*
 * The central window manager. It registers, unregisters, finds, shows and updates windows by type
 * or by instance. It reopens the previous window after an optional delay in milliseconds, and
 * opens the store and the score window. It has events for windows being shown, closed and updated,
 * and for the store closing.
 */
using System;
using UnityEngine;

namespace UnityClient.UI
{
    public interface IWindowsHandler
    {
        event Action<WindowType> OnWindowShowed;
        event Action<WindowType> OnWindowClosed;
        event Action<Window> OnWindowUpdated;
        event Action OnStoreClosed;

        void UpdateWindow(Window window);

        void RegisterWindow(Window window);

        void UnregisterWindowByName(WindowType type);

        /// <summary>
        /// The footer stays visible unless false is passed for footerVisible.
        /// </summary>
        void ShowWindowByName(WindowType type, bool footerVisible = true);

        void ShowWindow(Window window, bool footerVisible = true);

        Window FindWindowByType(WindowType type);

        void OpenPreviousWindow(float delayInMillisec = 0);

        void OpenStoreWindow();
        void OpenScoreWindow();
        void CloseScoreWindow();

        Window Current { get; }
        void SetUnloadWindowSuccessor(Action<GameObject> unloadPanel);
        WindowsLoader WindowLoader { get; set; }
    }
}
