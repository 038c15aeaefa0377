/*
 * Byte keys for game properties: a high block from 250 to 255, and a low block from 1 to 11 with 5
 * and 7 unused.
 */
namespace QuaneRel.Operations
{
    public enum GameParameter : byte
    {
        MaxPlayer = 255,
        IsVisible = 254,
        IsOpen = 253,
        PlayerCount = 252,
        Removed = 251,
        Properties = 250,
        MatchTime = 1,
        GameMode = 2,
        TeamBases = 3,
        MapName = 4,
        AllMatchedUsers = 6,
        IsMatchingDone = 8,
        Name = 9,
        MatchingDescriminator = 10,
        RoundsMode = 11,
    }
}
