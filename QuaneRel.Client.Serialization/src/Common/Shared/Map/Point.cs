/*
 * Positioned object that adds no data of its own; both constructors simply forward to the base
 * class.
 */
using System;
using AqlaSerializer;
using QuaneRel.InGame;

namespace QuaneRel.Common.Shared.Map
{
    [Serializable]
    [SerializableType(ModelId = AModelId.Common)]
    public class Point: PositionedObject
    {
        public Point(TransformData transform)
            : base(transform)
        {
        }

        public Point()
        {
        }
    }
}
