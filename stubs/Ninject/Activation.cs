// Stand-in for Ninject (dependency injection container): the resolution context handed to conditions and providers.
using System;
using System.Reflection;

namespace Ninject.Activation
{
    /// <summary>
    /// One resolution: what was asked for, and the type being built (null for method bindings).
    /// </summary>
    public interface IContext
    {
        IRequest Request { get; }
        Type Implementation { get; }
    }

    /// <summary>
    /// What is asked for: the service type, the target it is injected into (null when asked of the kernel
    /// directly) and the context of the object that asked.
    /// </summary>
    public interface IRequest
    {
        Type Service { get; }
        ITarget Target { get; }
        IContext ParentContext { get; }
    }

    /// <summary>
    /// The constructor parameter, property, field or method parameter being injected.
    /// </summary>
    public interface ITarget
    {
        string Name { get; }
        object[] GetCustomAttributes(Type attributeType, bool inherit);
    }

    /// <summary>
    /// Builds instances of T for a binding.
    /// </summary>
    public abstract class Provider<T>
    {
        protected abstract T CreateInstance(IContext context);
    }

    internal class Context : IContext
    {
        public Context(IRequest request, Type implementation)
        {
            Request = request;
            Implementation = implementation;
        }

        public IRequest Request { get; private set; }
        public Type Implementation { get; private set; }
    }

    internal class Request : IRequest
    {
        public Request(Type service, ITarget target, IContext parentContext)
        {
            Service = service;
            Target = target;
            ParentContext = parentContext;
        }

        public Type Service { get; private set; }
        public ITarget Target { get; private set; }
        public IContext ParentContext { get; private set; }
    }

    internal class Target : ITarget
    {
        private readonly ICustomAttributeProvider _attributes;

        public Target(string name, ICustomAttributeProvider attributes)
        {
            Name = name;
            _attributes = attributes;
        }

        public string Name { get; private set; }

        public object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            return _attributes.GetCustomAttributes(attributeType, inherit);
        }
    }
}
