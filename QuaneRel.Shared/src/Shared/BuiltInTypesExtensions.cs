/*
 * Squares a float, e.g. 3f.Sqr() is 9.
 */
namespace QuaneRel.Shared
{
    public static class BuiltInTypesExtensions
    {
        public static float Sqr(this float v)
        {
            return v * v;
        }
    }
}
