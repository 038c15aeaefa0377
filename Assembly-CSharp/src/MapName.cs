/// <summary>
/// Implicit values from zero: River through Volcano are 0 to 3, None is 4 and Lobby is 5.
/// </summary>
public enum MapName
{
    River,
    Temple,
    Egypt,
    Volcano,
    None,
    Lobby,
}
