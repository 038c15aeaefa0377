/*
 * Abstracts reading and writing instance members by reflection, with separate overloads for
 * properties and for fields.
 */
using System.Reflection;

namespace QuaneRel
{
  public interface IReflector
  {
    object GetValue(object instance, PropertyInfo property);

    object GetValue(object instance, FieldInfo field);

    void SetValue(object instance, PropertyInfo property, object value);

    void SetValue(object instance, FieldInfo field, object value);
  }
}
