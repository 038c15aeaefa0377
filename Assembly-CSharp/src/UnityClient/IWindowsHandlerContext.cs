/*
 * Registers and updates windows, and exposes an event for back-button presses.
 */
using System;
using UnityClient.UI;

namespace UnityClient
{
    public interface IWindowsHandlerContext
    {
        event Action BackBtnPressed;
        void RegisterWindow(IWindow window);

        void UpdateWindow(IWindow window);
    }
}
