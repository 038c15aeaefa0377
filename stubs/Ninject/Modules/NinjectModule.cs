// Stand-in for Ninject (dependency injection container): a module loads its bindings into a kernel.
using Ninject.Syntax;

namespace Ninject.Modules
{
    public abstract class NinjectModule
    {
        public IKernel Kernel { get; private set; }

        public virtual string Name
        {
            get { return GetType().FullName; }
        }

        public abstract void Load();

        internal void OnLoad(IKernel kernel)
        {
            Kernel = kernel;
            Load();
        }

        protected IBindingToSyntax<T> Bind<T>()
        {
            return Kernel.Bind<T>();
        }

        protected IBindingToSyntax<T> Rebind<T>()
        {
            Kernel.Unbind<T>();
            return Kernel.Bind<T>();
        }
    }
}
