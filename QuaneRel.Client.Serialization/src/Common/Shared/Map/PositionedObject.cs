/*
 * Base class holding a TransformData for map objects. Its parameterless constructor leaves
 * Transform null, and ToString prints the transform's text.
 */
using System;
using AqlaSerializer;
using QuaneRel.InGame;

namespace QuaneRel.Common.Shared.Map
{
    [Serializable]
    [SerializableType(ModelId = AModelId.Common)]
    public class PositionedObject
    {
        public TransformData Transform { get; set; }

        public PositionedObject(TransformData transform)
        {
            Transform = transform;
        }

        public PositionedObject() { } // for serializer

        public override string ToString()
        {
            return string.Format("PositionedObject: {0}", Transform);
        }
    }
}
