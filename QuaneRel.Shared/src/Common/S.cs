/*
 * Gives one shared instance per T, created with T's parameterless constructor by Internal's static
 * field initializer.
 */
using System.Runtime.CompilerServices;

namespace QuaneRel.Common
{
    public class S<T>
        where T : new()
    {
        public static T I
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Internal.Instance; }
        }

        public class Internal
        {
            public static T Instance = new T();
        }
    }
}
