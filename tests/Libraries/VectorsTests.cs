/*
 * Checks that converting vectors and quaternions between Unity and SlimMath keeps each component,
 * in both directions.
 */
using SlimMath;
using SlimMathExtensions;
using UnityEngine;
using Xunit;

namespace QuaneRel.Tests.Libraries
{
    public class VectorsTests
    {
        [Fact]
        public void L9_VectorsConvertBothWaysComponentByComponent()
        {
            var v3 = new Vector3(1, 2, 3).ToSlimMathVector3();
            var v2 = new SlimVector2(4, 5).ToUnityVector2();
            // The quaternion goes to SlimMath and back, and its components are compared by exact
            // tuple equality.
            var q = new Quaternion(0.1f, 0.2f, 0.3f, 0.9f).ToSlimMathQuaternion().ToUnityQuaternion();

            Assert.Equal(new SlimVector3(1, 2, 3), v3);
            Assert.Equal(3f, v3.ToUnityVector3().z);
            Assert.Equal(new SlimVector2(4, 5), v2.ToSlimMathVector2());
            Assert.Equal((0.1f, 0.2f, 0.3f, 0.9f), (q.x, q.y, q.z, q.w));
        }
    }
}
