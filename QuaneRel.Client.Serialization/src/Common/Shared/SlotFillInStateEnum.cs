/*
 * Signed-byte outcome of filling a slot: positive means success, negative values are errors.
 */
namespace QuaneRel.Common.Shared
{
    public enum SlotFillInStateEnum : sbyte
    {
        Success = 1,
        ErrorAmountOfTalentCardsWasDecreased = -1,
        ErrorNoValidTalentCanBeReceived = -2
    }
}
