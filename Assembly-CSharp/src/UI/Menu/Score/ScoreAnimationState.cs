namespace UI.Menu.Score
{
    /// <summary>
    /// Value of the score screen animator's "step" parameter, one per reward line in the order the
    /// lines are shown; None is no step.
    /// </summary>
    public enum ScoreAnimationState
    {
        None,
        LevelsAndPositionlIn,
        KillsIn,
        DeathsIn,
        AssistsIn,
        OneShotKillsIn,
        CoinsIn,
        CrystalsIn,
        PotionsIn,
        UserXpIn,
        TotalXPIn
    }
}
