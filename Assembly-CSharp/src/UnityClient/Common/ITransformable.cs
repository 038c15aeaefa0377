/*
 * Gives access to an object's transform and to its world position.
 */
using UnityEngine;
using Uniject;

namespace UnityClient.Common
{
    public interface ITransformable
    {
        ITransform Transform { get; }
        Vector3 Position { get; }
    }
}
