/*
 * Builds a vector turned a quarter turn in the X–Z plane with Y kept, so (1, 5, 2) becomes (-2, 5,
 * 1).
 */
using SlimMath;

namespace QuaneRel.Common.Shared.Extensions
{
    public static class SlimMathExtensions
    {
        public static SlimVector3 PerpendicularCCW2D(this SlimVector3 vector)
        {
            return new SlimVector3(-vector.Z, vector.Y, vector.X);
        }
    }
}
