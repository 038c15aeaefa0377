/*
 * Caches reflection data per type, separately on each thread, and creates instances from it.
 * GetInfo lazily builds the thread's Cache with a factory that makes a TypeInfo per type;
 * CreateNew uses Activator for value types and otherwise the cached parameterless constructor.
 */
using System;
using System.Linq;
using System.Reflection;

namespace QuaneRel.Shared
{
  public class TypeMembersCache
  {
    /// <summary>
    /// ThreadStatic gives each thread its own field, null until that thread first calls GetInfo.
    /// </summary>
    [ThreadStatic]
    private static Cache<Type, TypeInfo> _cache;

    public static TypeInfo GetInfo(Type type)
    {
      if (_cache == null)
      {
        _cache = new Cache<Type, TypeInfo>(t => new TypeInfo(t));
      }

      return _cache[type];
    }

    public static object CreateNew(Type type)
    {
      if (type.IsValueType)
      {
        return Activator.CreateInstance(type);
      }

      // Throws NullReferenceException when the type has no parameterless constructor, because that
      // property is then null.
      return GetInfo(type).ParameterlessConstructor.Invoke(null);
    }

    public struct TypeInfo
    {
      public PropertyInfo[] Properties { get; }

      public FieldInfo[] Fields { get; }

      public MethodInfo[] Methods { get; }

      public ConstructorInfo[] Constructors { get; }

      public ConstructorInfo ParameterlessConstructor { get; }

      public TypeInfo(Type type)
          : this()
      {
        // Instance members only; private members declared on base classes are not returned.
        Properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        Fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        Methods = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        Constructors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        ParameterlessConstructor = Constructors.FirstOrDefault(c => c.GetParameters().Length == 0);
      }
    }
  }
}
