namespace UI.Menu.Heroes
{
    /// <summary>
    /// Context whose texts come from the localization.
    /// </summary>
    public interface ILocalizable
    {
    }
}
