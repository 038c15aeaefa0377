/*
 * Shared operation codes in the block from 150 to 161, each one more than the last, starting with
 * BuyAmulet.
 */
namespace QuaneRel.Operations
{
    public enum SharedOperationCodes : byte
    {
        BuyAmulet = 150,
        BuyIAP = 151,
        BuyItem = 152,
        BuyItemUpgrade = 153,
        BuyPotions = 154,
        BuyCharacter = 155,
        ChatMessage = 156,
        BuyCharacterColor = 157,
        ConvertCurrency = 158,
        Cheat = 159,
        BuyCharacterTier = 160,
        BuyAbilityUpgrade = 161,
    }
}
