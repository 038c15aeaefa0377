namespace UI.Match.Hud
{
    /// <summary>
    /// Capture-the-flag events shown by the CTF popup, seen from the local team.
    /// </summary>
    public enum CTFEvent
    {
        YourFlagCaptured,
        EnemyFlagCaptured,
        YourFlagTaken,
        EnemyFlagTaken,
        YourFlagDropped,
        EnemyFlagDropped,
        YourFlagReturned,
        EnemyFlagReturned
    }
}
