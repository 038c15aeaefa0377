/*
 * Something with a world position that reacts to a given surface type.
 */
using UnityClient.AudioSystem.Surface;
using UnityEngine;

namespace UnityClient.Common
{
    public interface ISurfaceInteractor
    {
        Vector3 Position { get; }
        void InteractWithSurface(SurfaceType surfaceType);
    }
}
