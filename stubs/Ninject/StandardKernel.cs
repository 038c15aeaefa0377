// Stand-in for Ninject (dependency injection container): the kernel that holds bindings and builds objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Ninject.Activation;
using Ninject.Modules;
using Ninject.Parameters;
using Ninject.Syntax;

namespace Ninject
{
    public interface IKernel : IDisposable
    {
        IBindingToSyntax<T> Bind<T>();
        void Unbind<T>();
        T Get<T>(params IParameter[] parameters);
        object Get(Type service, params IParameter[] parameters);
        IEnumerable<NinjectModule> GetModules();
    }

    /// <summary>
    /// Loads the modules in order. A request is served by its binding whose condition holds (conditional bindings
    /// before plain ones), else a concrete class is built as itself. Objects get the constructor marked [Inject] or
    /// the longest one it can fill, then their [Inject] properties and methods, then IInitializable.Initialize.
    /// </summary>
    public class StandardKernel : IKernel
    {
        private readonly List<Binding> _bindings = new List<Binding>();
        private readonly List<NinjectModule> _modules = new List<NinjectModule>();
        private readonly ConditionalWeakTable<object, object> _activated = new ConditionalWeakTable<object, object>();

        /// <summary>
        /// The settings argument is ignored in this stub, unlike Ninject, whose kernel reads its
        /// options from the settings it is given.
        /// </summary>
        public StandardKernel(NinjectSettings settings, params NinjectModule[] modules)
        {
            Bind<IKernel>().ToMethod(context => this);
            foreach (var module in modules)
            {
                _modules.Add(module);
                module.OnLoad(this);
            }
        }

        public IBindingToSyntax<T> Bind<T>()
        {
            var binding = new Binding(typeof(T));
            _bindings.Add(binding);
            return new BindingBuilder<T>(binding);
        }

        public void Unbind<T>()
        {
            _bindings.RemoveAll(b => b.Service == typeof(T));
        }

        public T Get<T>(params IParameter[] parameters)
        {
            return (T)Get(typeof(T), parameters);
        }

        public object Get(Type service, params IParameter[] parameters)
        {
            return Resolve(new Request(service, null, null), parameters);
        }

        public IEnumerable<NinjectModule> GetModules()
        {
            return _modules;
        }

        /// <summary>
        /// Disposes the disposable objects the kernel holds once each, then forgets every binding.
        /// </summary>
        public void Dispose()
        {
            var held = _bindings.Where(b => b.Created && b.Instance is IDisposable && b.Instance != this).Select(b => b.Instance).Distinct().ToList();
            _bindings.Clear();
            foreach (IDisposable instance in held)
            {
                instance.Dispose();
            }
        }

        /// <summary>
        /// Nothing here tracks which requests are already being resolved, so a type that needs
        /// itself through its constructor parameters, directly or through others, recurses until
        /// the stack overflows; Ninject instead detects such a cyclical dependency and throws an
        /// ActivationException.
        /// </summary>
        private object Resolve(IRequest request, IEnumerable<IParameter> parameters)
        {
            var binding = FindBinding(request);
            if (binding == null)
            {
                if (!IsSelfBindable(request.Service))
                {
                    throw new ActivationException("No matching binding for " + request.Service + Describe(request));
                }
                binding = new Binding(request.Service);
            }
            if (binding.Singleton && binding.Created)
            {
                return binding.Instance;
            }

            var context = new Context(request, binding.Method == null ? binding.Implementation : null);
            var all = parameters == null ? binding.Parameters : binding.Parameters.Concat(parameters).ToList();
            var instance = binding.Method != null ? binding.Method(context) : Construct(context, all);
            if (binding.Singleton)
            {
                binding.Instance = instance;
                binding.Created = true;
            }
            Activate(instance, context, all);
            return instance;
        }

        private Binding FindBinding(IRequest request)
        {
            var matching = _bindings.Where(b => b.Service == request.Service && (b.Condition == null || b.Condition(request))).ToList();
            if (matching.Any(b => b.Condition != null))
            {
                matching = matching.Where(b => b.Condition != null).ToList();
            }
            if (matching.Count > 1)
            {
                throw new ActivationException("More than one matching binding for " + request.Service + Describe(request));
            }
            return matching.FirstOrDefault();
        }

        private object Construct(Context context, IList<IParameter> parameters)
        {
            var type = context.Implementation;
            var constructors = type.GetConstructors();
            var constructor = constructors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute), false))
                ?? constructors.OrderByDescending(c => c.GetParameters().Length)
                    .FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p, parameters)))
                ?? constructors.OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (constructor == null)
            {
                throw new ActivationException("No public constructor to build " + type);
            }

            var arguments = constructor.GetParameters().Select(p =>
            {
                var argument = parameters.OfType<ConstructorArgument>().FirstOrDefault(a => a.Name == p.Name);
                // a parameter with a default value that nothing is bound for gets the default, as in Ninject
                return argument != null ? argument.Value
                    : p.HasDefaultValue && !_bindings.Any(b => b.Service == p.ParameterType) ? p.DefaultValue
                    : ResolveTarget(p.ParameterType, p.Name, p, context);
            }).ToArray();
            return Invoke(() => constructor.Invoke(arguments));
        }

        private bool CanResolve(ParameterInfo parameter, IList<IParameter> parameters)
        {
            return parameters.OfType<ConstructorArgument>().Any(a => a.Name == parameter.Name)
                || _bindings.Any(b => b.Service == parameter.ParameterType)
                || IsSelfBindable(parameter.ParameterType) || parameter.HasDefaultValue;
        }

        private void Activate(object instance, Context context, IList<IParameter> parameters)
        {
            if (instance == null || _activated.TryGetValue(instance, out _))
            {
                return;
            }
            _activated.Add(instance, null);

            var type = instance.GetType();
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var value = parameters.OfType<PropertyValue>().FirstOrDefault(v => v.Name == property.Name);
                if (value != null)
                {
                    property.SetValue(instance, value.Value, null);
                }
                else if (property.CanWrite && Attribute.IsDefined(property, typeof(InjectAttribute)))
                {
                    property.SetValue(instance, ResolveTarget(property.PropertyType, property.Name, property, context), null);
                }
            }
            foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.IsDefined(typeof(InjectAttribute), true)))
            {
                var arguments = method.GetParameters().Select(p => ResolveTarget(p.ParameterType, p.Name, p, context)).ToArray();
                Invoke(() => method.Invoke(instance, arguments));
            }

            var initializable = instance as IInitializable;
            if (initializable != null)
            {
                initializable.Initialize();
            }
        }

        private object ResolveTarget(Type service, string name, ICustomAttributeProvider attributes, IContext parent)
        {
            return Resolve(new Request(service, new Target(name, attributes), parent), null);
        }

        private static bool IsSelfBindable(Type type)
        {
            return type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type != typeof(string)
                && !typeof(Delegate).IsAssignableFrom(type);
        }

        private static object Invoke(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private static string Describe(IRequest request)
        {
            var parent = request.ParentContext;
            return request.Target == null ? "" : " (" + request.Target.Name + " of " + (parent != null && parent.Implementation != null ? parent.Implementation.Name : "?") + ")";
        }
    }
}
