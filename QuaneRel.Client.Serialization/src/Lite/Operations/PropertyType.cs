/*
 * Flags for property scope; GameAndActor sets both bits, giving the value 3.
 */
using System;

namespace Lite.Operations
{
    [Flags]
    public enum PropertyType : byte
    {
        None = 0,
        Game = (1 << 0),
        Actor = (1 << 1),
        GameAndActor = (Game | Actor)
    };
}
