/*
 * A named, numbered popup that is shown and closed and is given parameters.
 */
namespace UnityClient.UI.Popups
{
    public interface IPopup : IVisible
    {
        string Name { get; }
        int Id { get; }
        object[] Parameters { set; }
        void Show();
        void Close();
    }
}
