// Stand-in for the Photon LoadBalancing codes: the room events and actor parameters that the game server sends.
namespace ExitGames.Client.Photon.LoadBalancing
{
    public class EventCode
    {
        public const byte Join = 255;
        public const byte Leave = 254;
        public const byte PropertiesChanged = 253;
    }

    public class ParameterCode
    {
        public const byte ActorNr = 254;
        public const byte TargetActorNr = 253;
        public const byte ActorList = 252;
        public const byte Properties = 251;
        public const byte PlayerProperties = 249;
    }
}
