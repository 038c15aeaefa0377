// Stand-in for SlimMath (the game's fork with Slim-prefixed types): 2D and 3D vectors.
using System.Globalization;
using AqlaSerializer;

namespace SlimMath
{
    [SerializableType]
    public struct SlimVector2
    {
        public float X;
        public float Y;

        public SlimVector2(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// Axes as in the engine: Right is +X, Up is +Y, Forward is +Z.
    /// </summary>
    [SerializableType]
    public struct SlimVector3
    {
        public float X;
        public float Y;
        public float Z;

        public SlimVector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static SlimVector3 Right { get { return new SlimVector3(1, 0, 0); } }
        public static SlimVector3 Up { get { return new SlimVector3(0, 1, 0); } }
        public static SlimVector3 Forward { get { return new SlimVector3(0, 0, 1); } }

        public static SlimVector3 operator +(SlimVector3 a, SlimVector3 b)
        {
            return new SlimVector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static SlimVector3 operator *(SlimVector3 a, float k)
        {
            return new SlimVector3(a.X * k, a.Y * k, a.Z * k);
        }

        public string ToString(string format)
        {
            return string.Format(CultureInfo.CurrentCulture, "X:{0} Y:{1} Z:{2}", X.ToString(format), Y.ToString(format), Z.ToString(format));
        }

        public override string ToString()
        {
            return ToString(null);
        }
    }
}
