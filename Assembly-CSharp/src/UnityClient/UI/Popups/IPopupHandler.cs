using System;
using UnityClient.Unsorted;

namespace UnityClient.UI.Popups
{
    /// <summary>
    /// Registers popups and shows, closes or finds them by name or by instance. Showing takes
    /// optional parameters and an activeOthers flag, which is false by default.
    /// </summary>
    public interface IPopupHandler : IRegistrator<IPopup>
    {
        event Action<string> OnPopupShowed;

        void ShowPopupByName(string name, object[] parameters = null, bool activeOthers = false);

        void ShowPopup(IPopup popup, object[] parameters = null, bool activeOthers = false);

        void ClosePopupByName(string name);

        void ClosePopup(IPopup popup);

        IPopup FindPopupByName(string name);
    }
}
