/*
 * Flag return modes, numbered zero to two in declaration order.
 */
namespace QuaneRel.GameServer.Modes
{
    public enum FlagReturnModeType
    {
        AutomaticReturn,
        ManualCarry,
        DelayedPickup
    }
}
