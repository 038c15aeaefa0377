// Stand-in for Ninject (dependency injection container): the fluent binding syntax used by the modules.
using System;
using System.Collections.Generic;
using Ninject.Activation;
using Ninject.Parameters;

namespace Ninject.Syntax
{
    public interface IBindingToSyntax<T>
    {
        IBindingWhenInNamedWithOrOnSyntax<T> ToSelf();
        IBindingWhenInNamedWithOrOnSyntax<TImplementation> To<TImplementation>() where TImplementation : T;
        IBindingWhenInNamedWithOrOnSyntax<TImplementation> ToMethod<TImplementation>(Func<IContext, TImplementation> method) where TImplementation : T;
    }

    public interface IBindingWhenInNamedWithOrOnSyntax<T>
    {
        IBindingWhenInNamedWithOrOnSyntax<T> When(Func<IRequest, bool> condition);
        IBindingWhenInNamedWithOrOnSyntax<T> WhenInjectedInto<TParent>();
        IBindingWhenInNamedWithOrOnSyntax<T> WhenInjectedExactlyInto<TParent>();
        IBindingWhenInNamedWithOrOnSyntax<T> InSingletonScope();
        IBindingWhenInNamedWithOrOnSyntax<T> WithConstructorArgument(string name, object value);
        IBindingWhenInNamedWithOrOnSyntax<T> WithPropertyValue(string name, object value);
    }

    internal class BindingBuilder<T> : IBindingToSyntax<T>, IBindingWhenInNamedWithOrOnSyntax<T>
    {
        private readonly Binding _binding;

        public BindingBuilder(Binding binding)
        {
            _binding = binding;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> ToSelf()
        {
            _binding.Implementation = _binding.Service;
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<TImplementation> To<TImplementation>() where TImplementation : T
        {
            _binding.Implementation = typeof(TImplementation);
            return new BindingBuilder<TImplementation>(_binding);
        }

        public IBindingWhenInNamedWithOrOnSyntax<TImplementation> ToMethod<TImplementation>(Func<IContext, TImplementation> method) where TImplementation : T
        {
            _binding.Implementation = null;
            _binding.Method = context => method(context);
            return new BindingBuilder<TImplementation>(_binding);
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> When(Func<IRequest, bool> condition)
        {
            _binding.Condition = condition;
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> WhenInjectedInto<TParent>()
        {
            return When(request => request.ParentContext != null && request.ParentContext.Implementation != null
                && typeof(TParent).IsAssignableFrom(request.ParentContext.Implementation));
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> WhenInjectedExactlyInto<TParent>()
        {
            return When(request => request.ParentContext != null && request.ParentContext.Implementation == typeof(TParent));
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> InSingletonScope()
        {
            _binding.Singleton = true;
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> WithConstructorArgument(string name, object value)
        {
            _binding.Parameters.Add(new ConstructorArgument(name, value));
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> WithPropertyValue(string name, object value)
        {
            _binding.Parameters.Add(new PropertyValue(name, value));
            return this;
        }
    }
}

namespace Ninject
{
    /// <summary>
    /// How one service type is served: a type to build or a method, under an optional condition, once or each time.
    /// </summary>
    internal class Binding
    {
        public Binding(Type service)
        {
            Service = service;
            Implementation = service;
        }

        public Type Service { get; private set; }
        public Type Implementation { get; set; }
        public Func<IContext, object> Method { get; set; }
        public Func<IRequest, bool> Condition { get; set; }
        public bool Singleton { get; set; }
        public bool Created { get; set; }
        public object Instance { get; set; }
        public List<IParameter> Parameters { get; } = new List<IParameter>();
    }
}
