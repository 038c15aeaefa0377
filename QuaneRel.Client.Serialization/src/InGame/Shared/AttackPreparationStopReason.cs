namespace QuaneRel.InGame.Shared
{
    /// <summary>
    /// CharacterState is 0, so an unset reason reads as CharacterState.
    /// </summary>
    public enum AttackPreparationStopReason
    {
        CharacterState,// child state or whatever, character just continue
        Death, // self-explainable
        AbilityUsage,//character is prevented by using ability, show interrupted animation
        AttackFinish
    }
}
