/*
 * Point tagged with a byte team value. ToString places the team before the base point's text, so
 * the output shows both the team and the transform.
 */
using System;
using AqlaSerializer;
using QuaneRel.InGame;

namespace QuaneRel.Common.Shared.Map
{
    [Serializable]
    [SerializableType(ModelId = AModelId.Common)]
    public class TeammedPoint : Point
    {
        public byte Team { get; set; }

        public TeammedPoint(TransformData transform, byte team)
            : base(transform)
        {
            Team = team;
        }

        public TeammedPoint()
        {
        }

        public override string ToString()
        {
            return string.Format("TeammedPoint: t:{0}, {1}", Team, base.ToString());
        }
    }
}
