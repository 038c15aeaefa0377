/*
 * Binding that reacts to context changes and lists the paths it references.
 */
using System.Collections.Generic;

namespace EZData
{
    public interface IBinding
    {
        void OnContextChange();
        IList<string> ReferencedPaths { get; }
    }
}
