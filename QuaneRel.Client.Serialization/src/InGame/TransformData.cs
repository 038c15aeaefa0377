/*
 * Value type holding a world position and rotation, with constructors for the common cases and
 * direction vectors derived from the rotation. Constructors that take no rotation use
 * SlimQuaternion.Identity, and the six-float overload builds the rotation with Unity3dEuler.
 */
using System;
using System.Xml.Serialization;

using AqlaSerializer;
using SlimMath;

#pragma warning disable 1591

namespace QuaneRel.InGame
{
    [SerializableType(ImplicitFields = ImplicitFieldsMode.PublicFields, ModelId = SerializationModel.WithXmlInfo)]
    [Serializable]
    public struct TransformData
    {
        /// <summary>
        /// Calling this() zeroes the struct first. This satisfies the C# rule that a struct
        /// constructor must definitely assign every field before its auto-properties are set.
        /// </summary>
        public TransformData(SlimVector3 position, SlimQuaternion rotation) : this()
        {
            Position = position;
            Rotation = rotation;
        }

        public TransformData(SlimVector3 position)
            : this()
        {
            Position = position;
            Rotation = SlimQuaternion.Identity;
        }

        public TransformData(float x, float y, float z, float rotationX, float rotationY, float rotationZ)
            : this()
        {
            Position = new SlimVector3(x, y, z);
            Rotation = SlimQuaternion.Unity3dEuler(rotationX, rotationY, rotationZ);
        }

        public TransformData(float x, float y, float z)
            : this()
        {
            Position = new SlimVector3(x, y, z);
            Rotation = SlimQuaternion.Identity;
        }

        /// <summary>
        /// Forward, Up and Right rotate the unit axes by Rotation on each read. XmlIgnore and
        /// NonSerializableMember keep these derived values out of both the XML and the
        /// AqlaSerializer model.
        /// </summary>
        [XmlIgnore]
        [NonSerializableMember(ModelId = SerializationModel.WithXmlInfo)]
        public SlimVector3 Forward => Rotation * SlimVector3.Forward;
        [XmlIgnore]
        [NonSerializableMember(ModelId = SerializationModel.WithXmlInfo)]
        public SlimVector3 Up => Rotation * SlimVector3.Up;
        [XmlIgnore]
        [NonSerializableMember(ModelId = SerializationModel.WithXmlInfo)]
        public SlimVector3 Right => Rotation * SlimVector3.Right;

        /// <summary>
        /// World position
        /// </summary>
        public SlimVector3 Position { get; set; }
        /// <summary>
        /// World rotation
        /// </summary>
        public SlimQuaternion Rotation { get; set; }

        /// <summary>
        /// Passes F1 to each part's ToString, so the position and rotation are formatted together
        /// inside braces.
        /// </summary>
        public override string ToString()
        {
            return "{P: " + Position.ToString("F1") + ", R: " + Rotation.ToString("F1") + "}";
        }
    }
}
