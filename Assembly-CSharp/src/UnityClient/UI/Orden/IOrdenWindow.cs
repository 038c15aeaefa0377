/*
 * A named, numbered window that takes parameters, shows, closes and can reopen its previous
 * window.
 */
namespace UnityClient.UI.Orden
{
    public interface IOrdenWindow : IVisible
    {
        string Name { get; }
        int Id { get; }
        object[] Parameters { get; set; }
        IOrdenWindow PreviousWindow { get; set; }
        void OpenPreviousWindow();

        void Show();
        void Close();
    }
}
