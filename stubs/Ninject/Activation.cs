// Stand-in for Ninject (dependency injection container): the resolution context handed to conditions and providers.
using System;
using System.Reflection;

namespace Ninject.Activation
{
    /// <summary>
    /// One resolution: the kernel, what was asked for, and the type being built (null for method bindings).
    /// </summary>
    public interface IContext
    {
        IKernel Kernel { get; }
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
        Type Type { get; }
        MemberInfo Member { get; }
        object[] GetCustomAttributes(Type attributeType, bool inherit);
    }

    /// <summary>
    /// Builds instances of T for a binding.
    /// </summary>
    public abstract class Provider<T>
    {
        public object Create(IContext context)
        {
            return CreateInstance(context);
        }

        protected abstract T CreateInstance(IContext context);
    }

    internal class Context : IContext
    {
        public Context(IKernel kernel, IRequest request, Type implementation)
        {
            Kernel = kernel;
            Request = request;
            Implementation = implementation;
        }

        public IKernel Kernel { get; private set; }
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

        public Target(string name, Type type, MemberInfo member, ICustomAttributeProvider attributes)
        {
            Name = name;
            Type = type;
            Member = member;
            _attributes = attributes;
        }

        public string Name { get; private set; }
        public Type Type { get; private set; }
        public MemberInfo Member { get; private set; }

        public object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            return _attributes.GetCustomAttributes(attributeType, inherit);
        }
    }
}
