/*
 * Exposes visibility as a bindable boolean property.
 */
using EZData;

namespace UnityClient.UI
{
    public interface IVisibleProperty
    {
        Property<bool> VisibleProperty { get; }
    }
}
