/*
 * Makes the calling thread format and parse with the invariant culture.
 */
using System.Threading;

namespace QuaneRel.Common
{
    public static class CurrentThreadHelper
    {
        public static void EnsureInitialized()
        {
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        }
    }
}
