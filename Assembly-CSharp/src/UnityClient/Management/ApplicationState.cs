/*
 * Application stages from menu loading through matchmaking and the match to match results.
 */
using System;

namespace UnityClient.Management
{
    [Flags]
    public enum ApplicationState : uint
    {
        MenuLoading = 0,
        Menu = 1,
        MatchMacking = 2,
        MatchLoading = 3,
        Match = 4,
        MatchResult = 5
    }
}
