/*
 * Lets a service claim an incoming Photon event by returning true, and receive update calls.
 */
using ExitGames.Client.Photon;

namespace QuaneRel.Client.Guild
{
    interface IPhotonEventsHandler
    {
        bool TryHandleEvent(EventData photonEvent);

        void HandleUpdate();
    }
}
