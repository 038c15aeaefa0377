namespace Lite.Operations
{
    public enum ParameterKey : byte
    {
        GameId = (byte)255,
        ActorNr = (byte)254,
        TargetActorNr = (byte)253,
        Actors = (byte)252,
        Properties = (byte)251,
        Broadcast = (byte)250,
        ActorProperties = (byte)249,

        /// <summary>
        /// Declared out of numeric order at 237. Lookups use the value, not the position.
        /// </summary>
        ActorPublicPropertiesKeys = (byte)237,

        GameProperties = (byte)248,
        Cache = (byte)247,
        ReceiverGroup = (byte)246,
        Data = (byte)245,
        Code = (byte)244,
        Flush = (byte)243,
        /// <summary>
        /// 242 is unused between Flush (243) and DeleteCacheOnLeave (241).
        /// </summary>
        DeleteCacheOnLeave = (byte)241,
        Group = (byte)240,//changeGroup
        GroupsForRemove = (byte)239,
        GroupsForAdd = (byte)238,
        CustomEventCode = (byte)236
        //if you want to change an enumeration - do not change key number
        //otherwise you might corrupt game state saving (restoring progress)
        //which uses property names
    }

    /// <summary>
    /// Explicit values 0–7; DoNotCache is the default.
    /// </summary>
    public enum CacheOperation
    {
        DoNotCache = 0,
        MergeCache = 1,
        ReplaceCache = 2,
        RemoveCache = 3,
        AddToRoomCache = 4,
        AddToRoomCacheGlobal = 5,
        RemoveFromRoomCache = 6,
        RemoveFromCacheForActorsLeft = 7,
    }
}
