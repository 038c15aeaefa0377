using AqlaSerializer;

namespace QuaneRel.InGame
{
    ///<summary>
    /// keep in sync with Box2dHelper.DisassembleLevel !!!!!!!!!!!!
    ///</summary>
    public enum GameMode : byte
    {
        // NOTE - configure GameModeSettingsFactoryExtensions and ModeControllerFactory!
        Team,
        TeamFlag,
        Deathmatch,

        Debug1Player,
        Debug2Players,
        Debug3Players,

        GuildTeamFlag,

        TeamFlagPve,
        TeamPve,
        CastleDefense,

        Tutorial,
        Tutorial2,

        DeathmatchFacebook,
        DebugForceHalfBots,

        TeamControlArea,
        TeamControlAreaPve,
        TeamPtk,
        TeamPtkPve,
        /// <summary>
        /// Values count from Team = 0 up to Tutorial3 = 18. Inserting a mode above this line shifts
        /// every later value.
        /// </summary>
        Tutorial3,

        // Named by the game client only; the server runs none of these.
        Jump,
        CaptureTheAsiaFlag,
        JumpMatchCaptureAsiaFlag,
        CoopFountain,
        FFA1v1,
        HR,
        Ranked1v1,
        FFA2v2,
        FFA3v3,
        Mob2v2,
        Mob3v3,
        Coop2v2,
        Coop3v3,
        HighScore,
        ClansClashBlue,
        ClansClashRed,
        PvPBlue,
        PvPRed,
        RaidBoss,
        PVP,
    }

    /// <summary>
    /// Separate from GameMode and not a byte; Other is 0.
    /// </summary>
    public enum GameModeCommon
    {
        // # of match without bots and without pvp
        Other,
        Deathmatch, // # of match without bots
        SimpleTeam, // # of match without bots (includes PTK without last battle)

        // # pvp value for statistics has to remain constant over time,
        ControlArea,
        Flag,
        Ptk, //all PTK modes are equivalent according to statistics
        CastleDefense,

        //NOTE: if you add/remove new game mode be sure to check
        //IEnumerable<GameModeCommon> GameModeToCommonModeActionMappingExtension.AllCommonModes are correct 
    }

    /// <summary>
    /// All is its own value, not Hostile | Friendly; this enum is not a flags type.
    /// </summary>
    [SerializableType(ModelId = ModelIds.SharedSettingsModel)]
    public enum RelationalTargets
    {
        Hostile,
        Friendly,
        All
    }
}
