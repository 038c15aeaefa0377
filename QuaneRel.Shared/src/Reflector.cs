/*
 * Implements IReflector with direct reflection calls. Property reads and writes pass no index
 * arguments, so they suit only non-indexed properties. Fields are read and written straight
 * through FieldInfo.
 */
using System.Reflection;
using AqlaSerializer;

namespace QuaneRel
{
    public class Reflector : IReflector
    {
        public object GetValue(object instance, PropertyInfo property)
        {
            return property.GetValue(instance, BindingFlags.Default, null, null, null);
        }

        public object GetValue(object instance, FieldInfo field)
        {
            return field.GetValue(instance);
        }

        public void SetValue(object instance, PropertyInfo property, object value)
        {
            property.SetValue(instance, value, null);
        }

        public void SetValue(object instance, FieldInfo field, object value)
        {
            field.SetValue(instance, value);
        }
    }
}
