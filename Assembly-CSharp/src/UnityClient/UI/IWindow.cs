/*
 * A UI window that shows itself, closes with an optional unload callback, and reopens the windows
 * recorded before it.
 */
using System;
using UnityEngine;

namespace UnityClient.UI
{
    public interface IWindow : IVisible
    {
        IWindow[] PreviousWindows { get; set; }
        void OpenPreviousWindows();

        void Show();
        void Close(Action<GameObject> unloadPanel = null);
        bool IsInstatiated { get; set; }
    }
}
