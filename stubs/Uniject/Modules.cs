// Stand-in for Uniject (testable wrappers over engine objects, injected by Ninject): the kernel and its engine bindings.
using System.Linq;
using System.Runtime.CompilerServices;
using Ninject;
using Ninject.Activation;
using Ninject.Modules;
using Uniject;
using Uniject.Impl;
using UnityEngine;

/// <summary>
/// Settings for kernels that build engine objects.
/// </summary>
public class UnityNinjectSettings : NinjectSettings
{
}

/// <summary>
/// Keeps the kernel the game shares; each kernel it makes also loads UnityModule and LateBoundModule after the given modules.
/// </summary>
public static class UnityInjector
{
    private static IKernel _kernel;

    public static IKernel Get()
    {
        return _kernel ?? (_kernel = GetNewKernel());
    }

    public static IKernel GetNewKernel(params NinjectModule[] modules)
    {
        return new StandardKernel(new UnityNinjectSettings(), modules.Concat(new NinjectModule[] { new UnityModule(), new LateBoundModule() }).ToArray());
    }

    /// <summary>
    /// Disposes the shared kernel and replaces it with one made of these modules.
    /// </summary>
    public static void RecreateKernel(params NinjectModule[] modules)
    {
        if (_kernel != null)
        {
            _kernel.Dispose();
        }
        _kernel = GetNewKernel(modules);
    }
}

/// <summary>
/// Serves TestableGameObject: with [Resource(path)] a new copy of that prefab from Resources, else the game object of
/// the object being built (made, named after its type, by the first such request of that object, kept across scene loads).
/// </summary>
public class UnityModule : NinjectModule
{
    private static readonly ConditionalWeakTable<IContext, UnityGameObject> Owned = new ConditionalWeakTable<IContext, UnityGameObject>();

    public override void Load()
    {
        Bind<TestableGameObject>().ToMethod(context => GameObjectFor(context));
        Bind<UnityGameObject>().ToMethod(context => GameObjectFor(context));
    }

    internal static UnityGameObject GameObjectFor(IContext context)
    {
        var parent = context.Request.ParentContext;
        var target = context.Request.Target;
        var resource = target == null ? null : target.GetCustomAttributes(typeof(ResourceAttribute), false).Cast<ResourceAttribute>().FirstOrDefault();
        UnityGameObject obj;
        if (resource == null && parent != null && Owned.TryGetValue(parent, out obj))
        {
            return obj;
        }

        obj = new UnityGameObject(resource != null
            ? Object.Instantiate(Resources.Load<GameObject>(resource.Path))
            : new GameObject(parent != null && parent.Implementation != null ? parent.Implementation.Name : context.Request.Service.Name));
        // a service's own object lives as long as the kernel that made it; a prefab's copy belongs to its scene
        obj.DontDestroyOnLoad = resource == null;
        if (parent != null && !Owned.TryGetValue(parent, out _))
        {
            Owned.Add(parent, obj);
        }
        return obj;
    }
}

namespace Uniject.Impl
{
    /// <summary>
    /// Serves the component wrappers (transform, animator, audio source, character controller) of the game object of
    /// the object being built, bound late from that object.
    /// </summary>
    public class LateBoundModule : NinjectModule
    {
        public override void Load()
        {
            Bind<ITransform>().ToMethod(context => new UnityTransform(UnityModule.GameObjectFor(context).obj));
            Bind<IAnimator>().ToMethod(context => new UnityAnimator(UnityModule.GameObjectFor(context).obj));
            Bind<IAudioSource>().ToMethod(context => new UnityAudioSource(UnityModule.GameObjectFor(context).obj));
            Bind<ICharacterController>().ToMethod(context => new UnityCharacterController(UnityModule.GameObjectFor(context).obj));
        }
    }
}
