/*
 * Serializer reader that steps through tokens as an IEnumerator, with flags that tell what kind
 * the current token is.
 */
using System.Collections;
using System.Collections.Generic;

namespace Common.Serializer
{
    public interface ISerializerReader : IEnumerator
    {
        bool IsPropertyName { get; }
        bool IsFloat { get; }
        bool IsInteger { get; }
        bool IsStartObject { get; }
        bool IsEndObject { get; }
    }
}
