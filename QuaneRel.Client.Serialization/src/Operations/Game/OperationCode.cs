/*
 * Byte codes for in-match client operations, from authentication and movement to attacks,
 * abilities and tutorial controls.
 */
namespace QuaneRel.Operations.Game
{
    public enum OperationCode : byte
    {
        /// <summary>
        /// Leave takes 254, apart from the run from 1 to 18 that the other codes fill.
        /// </summary>
        Leave = 254,
        Authenticate = 1,
        StartReady = 2,
        Damage = 3,
        Timestamp = 4,
        Move = 5,
        Jump = 6,
        JumpStop = 7,
        Shoot = 8,
        InstantRevive = 9,
        AbilityUse = 10,
        GetInstantReviveGoldPrice = 11,
        MeleeAttack = 12,
        ChangeIsBlockUsing = 13,
        TutorialAllowBotAttack = 14,
        TutorialAllowBotMovement = 15,
        PrepareAttack = 16,
        CustomLeaveGame = 17,
        SetFocusingTarget = 18,
    }
}
