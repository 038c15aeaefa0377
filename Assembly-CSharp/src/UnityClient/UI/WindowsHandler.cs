/*
 * Windows are registered by type in a dictionary, and a type that is not registered is requested
 * from the loader on lookup. ShowWindow and OpenPreviousWindow both end in SwitchTo, which closes
 * the old current window with the stored unload callback, makes the new one current, shows it and
 * raises OnWindowShowed. ShowWindow pushes the replaced window onto the history stack, while going
 * back only pops, so history shrinks on back and never gains the window being left. UpdateWindow
 * is a separate path by which windows report a state change, turned here into updated, closed and
 * store-closed events.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace UnityClient.UI
{
    /// <summary>
    /// Keeps the menu windows by type, shows one at a time and remembers the ones it replaced, so
    /// back goes to the previous window (the main one when there is none).
    /// </summary>
    public class WindowsHandler : IWindowsHandler
    {
        /// <summary>
        /// One window per type; registering a second window of the same type replaces the first.
        /// </summary>
        private readonly Dictionary<WindowType, Window> _windows = new Dictionary<WindowType, Window>();
        private readonly Stack<Window> _previous = new Stack<Window>();
        private Action<GameObject> _unloadPanel;

        public event Action<WindowType> OnWindowShowed;
        public event Action<WindowType> OnWindowClosed;
        public event Action<Window> OnWindowUpdated;
        public event Action OnStoreClosed;

        public Window Current { get; private set; }

        public WindowsLoader WindowLoader { get; set; }

        public void UpdateWindow(Window window)
        {
            if (OnWindowUpdated != null)
            {
                OnWindowUpdated(window);
            }
            // Every update is forwarded, but the closed events fire only when the window reports
            // itself hidden.
            if (window.Visible)
            {
                return;
            }
            if (OnWindowClosed != null)
            {
                OnWindowClosed(window.Type);
            }
            if (window.Type == WindowType.Store && OnStoreClosed != null)
            {
                OnStoreClosed();
            }
        }

        public void RegisterWindow(Window window)
        {
            _windows[window.Type] = window;
        }

        public void UnregisterWindowByName(WindowType type)
        {
            _windows.Remove(type);
        }

        public void ShowWindowByName(WindowType type, bool footerVisible = true)
        {
            ShowWindow(FindWindowByType(type), footerVisible);
        }

        public void ShowWindow(Window window, bool footerVisible = true)
        {
            // Showing the window that is already current and visible does nothing; a hidden
            // current window is shown again without being pushed onto history.
            if (window == Current && window.Visible)
            {
                return;
            }
            // The window being shown is never pushed as its own predecessor.
            if (Current != null && Current != window)
            {
                _previous.Push(Current);
            }
            SwitchTo(window);
        }

        /// <summary>
        /// A window not in the scene is loaded by the windows loader; null when neither has it.
        /// </summary>
        public Window FindWindowByType(WindowType type)
        {
            Window window;
            if (!_windows.TryGetValue(type, out window) && WindowLoader != null)
            {
                window = WindowLoader.Load(type);
            }
            return window;
        }

        public void OpenPreviousWindow(float delayInMillisec = 0)
        {
            if (delayInMillisec > 0)
            {
                // With a delay, a UniRx timer calls back once after it with no delay, e.g. 300
                // gives one switch about 300 ms later.
                Observable.Timer(TimeSpan.FromMilliseconds(delayInMillisec)).Subscribe(_ => OpenPreviousWindow());
                return;
            }
            // With empty history, back falls to the main window, found or loaded like any other
            // type.
            SwitchTo(_previous.Count > 0 ? _previous.Pop() : FindWindowByType(WindowType.Main));
        }

        public void OpenStoreWindow()
        {
            ShowWindowByName(WindowType.Store);
        }

        /// <summary>
        /// The score panel shows over the menu, so the current window closes while it is up.
        /// </summary>
        public void OpenScoreWindow()
        {
            if (Current != null)
            {
                Current.Close(_unloadPanel);
            }
        }

        public void CloseScoreWindow()
        {
            // This goes through ShowWindow, so the window closed for the score panel is still
            // Current and is pushed onto history unless it is the main window itself.
            ShowWindowByName(WindowType.Main);
        }

        public void SetUnloadWindowSuccessor(Action<GameObject> unloadPanel)
        {
            // The callback is handed to every Close made here, in SwitchTo and in OpenScoreWindow.
            _unloadPanel = unloadPanel;
        }

        private void SwitchTo(Window window)
        {
            if (Current != null && Current != window)
            {
                Current.Close(_unloadPanel);
            }
            // Current is assigned before Show, so OnWindowShowed handlers already see the new
            // window as current.
            Current = window;
            window.Show();
            if (OnWindowShowed != null)
            {
                OnWindowShowed(window.Type);
            }
        }
    }
}
