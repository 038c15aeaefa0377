/*
 * Marks a positioned center together with a float range around it. The parameterless constructor
 * leaves Transform unset and Range at zero for the serializer.
 */
using System;
using AqlaSerializer;
using QuaneRel.InGame;

namespace QuaneRel.Common.Shared.Map
{
    [Serializable]
    [SerializableType(ModelId = AModelId.Common)]
    public class ControlAreaCenterInfo: PositionedObject
    {
        public float Range { get; set; }

        public ControlAreaCenterInfo()
        {
            // for serializer
        }

        public ControlAreaCenterInfo(TransformData transform, float range)
            : base(transform)
        {
            Range = range;
        }
    }
}
