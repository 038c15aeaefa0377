/*
 * A hero view with a friendly flag and a visibility switch, respawned at a given position.
 */
using Ninject;

namespace UnityClient.Heroes
{
    public interface INexusView : IHeroView
    {
        bool Friendly { get; set; }

        void Respawn(UnityEngine.Vector3 position);

        bool Visible { set; }
    }
}
