/*
 * Built-in operation codes count down from 255, but 250 is skipped, so Ping is 249.
 */
using QuaneRel.Operations;

namespace Lite.Operations
{
    public enum LiteOperationCode : byte
    {
        Join = 255,
        Leave = 254,
        RaiseEvent = 253,
        SetProperties = 252,
        GetProperties = 251,
        Ping = 249,
        ChangeGroups = 248,
    }
}
