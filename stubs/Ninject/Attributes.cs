// Stand-in for Ninject (dependency injection container): the attributes, interfaces and exception the game names.
using System;

namespace Ninject
{
    /// <summary>
    /// Marks the constructor to use, or a public field, property or method the kernel fills after construction.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
    public class InjectAttribute : Attribute
    {
    }

    /// <summary>
    /// Asks for the binding of this name; bindings here carry no names, so any binding of the type serves.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field)]
    public class NamedAttribute : Attribute
    {
        public NamedAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// Initialize runs once the kernel has built the object and injected its members.
    /// </summary>
    public interface IInitializable
    {
        void Initialize();
    }

    /// <summary>
    /// Settings handed to the kernel by the host; the container needs none of its own.
    /// </summary>
    public class NinjectSettings
    {
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message)
        {
        }
    }
}
