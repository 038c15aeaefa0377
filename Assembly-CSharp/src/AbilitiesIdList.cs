/// <summary>
/// Abilities the client treats by id. The values must be the ids these abilities have in the
/// server's static data.
/// </summary>
public enum AbilitiesIdList
{
    HiddenTrap,
    Electric
}
