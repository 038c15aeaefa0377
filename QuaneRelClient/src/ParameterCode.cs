/*
 * Named byte constants for parameter codes; all five values differ.
 */
namespace QuaneRel.Client
{
    public class ParameterCode
    {
        public const byte ActorList = 252;
        public const byte ActorNr = 254;
        public const byte PlayerProperties = 249;
        public const byte Properties = 251;
        public const byte TargetActorNr = 253;
    }
}
