/*
 * Reports whether an entity equals its type's default value; for reference-type entities the
 * result is always false.
 */
using JetBrains.Annotations;

namespace QuaneRel.Databases.Base
{
    public static class DatabaseExtensions{
        public static bool IsNullOrEmpty<T>(this T entity) where T : IDatabaseEntity{
            T value = default(T);
            return value != null && value.Equals(entity);
        }
    }
}
