namespace Tutorial
{
    /// <summary>
    /// Values of the phase flags of TutorialDataHandler (IsPhase2Completed...): a phase counts as
    /// complete only when its flag is exactly Completed.
    /// </summary>
    public static class PhaseResult
    {
        public const int NotCompleted = 0;
        public const int Completed = 1;
    }
}
