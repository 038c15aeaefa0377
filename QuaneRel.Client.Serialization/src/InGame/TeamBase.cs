/*
 * Serializable team base area holding a team byte, a center position and a radius, with the
 * squared radius stored alongside.
 */
using AqlaSerializer;
using SlimMath;
using System;

namespace QuaneRel.InGame
{
    using System.Xml.Serialization;

    [SerializableType(ModelId = SerializationModel.WithXmlInfo)]
    [Serializable]
    public class TeamBase
    {
        public SlimVector3 Position { get; set; }
        public float Radius { get; set; }
        public float RadiusSquared { get; set; }
        public byte Team { get; set; }

        public TeamBase(byte team, SlimVector3 position, float radius)
        {
            Position = position; 
            Radius = radius;
            // Computed once, here. Setting Radius later leaves RadiusSquared unchanged; for
            // example, radius 3 gives 9.
            RadiusSquared = Radius * Radius;
            Team = team;
        }

        public TeamBase() { }
    }
}
