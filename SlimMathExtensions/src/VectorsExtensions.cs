/*
 * Converts Unity vectors and quaternions to SlimMath types and back through extension methods,
 * copying each component by name. Each method is a stateless conversion, so they can be called in
 * any order.
 */
using SlimMathExtensions;

namespace SlimMathExtensions
{
	public static class VectorsExtensions
	{
		public static SlimMath.SlimVector3 ToSlimMathVector3 (this UnityEngine.Vector3 v) {
			return new SlimMath.SlimVector3(v.x,v.y,v.z);
		}
		public static UnityEngine.Vector3 ToUnityVector3 (this SlimMath.SlimVector3 v) {
			return new UnityEngine.Vector3(v.X,v.Y,v.Z);
		}
		public static SlimMath.SlimVector2 ToSlimMathVector2 (this UnityEngine.Vector2 v) {
			return new SlimMath.SlimVector2(v.x,v.y);
		}
		public static UnityEngine.Vector2 ToUnityVector2 (this SlimMath.SlimVector2 v) {
			return new UnityEngine.Vector2(v.X,v.Y);
		}
		public static SlimMath.SlimQuaternion ToSlimMathQuaternion (this UnityEngine.Quaternion v) {
			return new SlimMath.SlimQuaternion(v.x,v.y,v.z,v.w);
		}
		/// <summary>
		/// Unity's quaternion constructor takes x, y, z, w in that order, so W must stay last.
		/// </summary>
		public static UnityEngine.Quaternion ToUnityQuaternion (this SlimMath.SlimQuaternion v) {
			return new UnityEngine.Quaternion(v.X,v.Y,v.Z,v.W);
		}
	}
}
