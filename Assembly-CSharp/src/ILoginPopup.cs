/*
 * Visible login popup that offers logging in now or putting it off through Later.
 */
using UnityClient;

public interface ILoginPopup : IVisible
{
    void Login();
    void Later();
}
