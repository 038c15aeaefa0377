/*
 * Popup contract with a bindable visibility flag plus calls to show and close.
 */
using UnityClient;

namespace Assets.Scripts.Contexts.MenuContext.Popup
{
    public interface IQueablePopup : IVisible
    {
        EZData.Property<bool> VisibleProperty { get; }
        void ShowPopup();
        void ClosePopup();
    }
}
