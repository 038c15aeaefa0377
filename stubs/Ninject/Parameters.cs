// Stand-in for Ninject (dependency injection container): values given by name to a constructor or property.
namespace Ninject.Parameters
{
    public interface IParameter
    {
    }

    /// <summary>
    /// The value for the constructor parameter of this name.
    /// </summary>
    public class ConstructorArgument : IParameter
    {
        public ConstructorArgument(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
    }

    /// <summary>
    /// The value set on the public property of this name after construction.
    /// </summary>
    public class PropertyValue : IParameter
    {
        public PropertyValue(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
    }
}
