namespace UnityClient.UI
{
    /// <summary>
    /// Panels that can be named in code.
    /// </summary>
    public enum PanelType
    {
        VictoryChestPopup,
        UnlockChestPopup,
        Talents,
        Store,
        HeroesPick,
        MainMenu,
        MatchResult
    }
}
