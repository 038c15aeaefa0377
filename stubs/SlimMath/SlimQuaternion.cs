// Stand-in for SlimMath (the game's fork with Slim-prefixed types): rotations, with the engine's Euler order.
using System;
using System.Globalization;
using AqlaSerializer;

namespace SlimMath
{
    [SerializableType]
    public struct SlimQuaternion
    {
        private const float Deg2Rad = (float)(Math.PI / 180);

        public float X;
        public float Y;
        public float Z;
        public float W;

        public SlimQuaternion(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public static SlimQuaternion Identity { get { return new SlimQuaternion(0, 0, 0, 1); } }

        /// <summary>
        /// Angles in degrees, applied as the engine does: around Z, then X, then Y.
        /// </summary>
        public static SlimQuaternion Unity3dEuler(float x, float y, float z)
        {
            return Multiply(Multiply(Axis(0, 1, 0, y), Axis(1, 0, 0, x)), Axis(0, 0, 1, z));
        }

        /// <summary>
        /// The inverse of Unity3dEuler, each angle in degrees within [0, 360).
        /// </summary>
        public SlimVector3 Unity3dEulerAngles
        {
            get
            {
                var sinX = Math.Max(-1f, Math.Min(1f, -2 * (Y * Z - W * X)));
                var x = Math.Asin(sinX);
                var y = Math.Atan2(2 * (X * Z + W * Y), 1 - 2 * (X * X + Y * Y));
                var z = Math.Atan2(2 * (X * Y + W * Z), 1 - 2 * (X * X + Z * Z));
                return new SlimVector3(Degrees(x), Degrees(y), Degrees(z));
            }
        }

        public static SlimVector3 operator *(SlimQuaternion q, SlimVector3 v)
        {
            // v + 2w(u x v) + 2u x (u x v), u being the vector part
            var tx = 2 * (q.Y * v.Z - q.Z * v.Y);
            var ty = 2 * (q.Z * v.X - q.X * v.Z);
            var tz = 2 * (q.X * v.Y - q.Y * v.X);
            return new SlimVector3(v.X + q.W * tx + q.Y * tz - q.Z * ty, v.Y + q.W * ty + q.Z * tx - q.X * tz, v.Z + q.W * tz + q.X * ty - q.Y * tx);
        }

        public string ToString(string format)
        {
            return string.Format(CultureInfo.CurrentCulture, "X:{0} Y:{1} Z:{2} W:{3}", X.ToString(format), Y.ToString(format), Z.ToString(format), W.ToString(format));
        }

        public override string ToString()
        {
            return ToString(null);
        }

        private static SlimQuaternion Axis(float x, float y, float z, float degrees)
        {
            var half = degrees * Deg2Rad / 2;
            var s = (float)Math.Sin(half);
            return new SlimQuaternion(x * s, y * s, z * s, (float)Math.Cos(half));
        }

        private static SlimQuaternion Multiply(SlimQuaternion a, SlimQuaternion b)
        {
            return new SlimQuaternion(
                a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
                a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X,
                a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W,
                a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);
        }

        private static float Degrees(double radians)
        {
            var d = (float)(radians / Deg2Rad) % 360f;
            return d < 0 ? d + 360f : d;
        }
    }
}
