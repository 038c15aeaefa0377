/*
 * Built-in event codes count down from 255, which leaves low values free.
 */
namespace Lite.Events
{
    public enum LiteEventCode : byte
    {
        Join = 255,
        Leave = 254,
        PropertiesChanged = 253,
        CustomEvent = 252,
        //-----total 4
        NoCodeSet = 0,//for custom events
    }
}
