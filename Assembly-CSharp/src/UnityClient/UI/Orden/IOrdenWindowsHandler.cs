/*
 * Manages windows by name. It registers, finds and shows them with optional parameters, reopens
 * the previous window and closes windows. It reports each shown window's name through an event.
 */
using System;
using UnityClient;
using UnityClient.UI;

namespace UnityClient.UI.Orden
{
    public interface IOrdenWindowsHandler
    {
        event Action<string> OnWindowShowed;

        void RegisterWindow(IOrdenWindow window);

        void ShowWindowByName(string name, object[] parameters = null);

        void ShowWindow(IOrdenWindow window, object[] parameters = null);

        IOrdenWindow FindWindowByName(string name);

        void OpenPreviousWindow();

        void CloseWindows();
    }
}
