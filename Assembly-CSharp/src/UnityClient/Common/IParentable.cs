/*
 * Anything that can be attached under a given parent transform.
 */
using Uniject;

namespace UnityClient.Common
{
    public interface IParentable
    {
        void SetParent(ITransform parent);
    }
}
