// Stand-in for Ninject (a small dependency-injection container), written from its callers in this repository.
namespace Ninject.Modules
{
    using System;
    using Ninject.Syntax;

    /// <summary>
    /// A module whose <see cref="Load"/> declares bindings with Bind.
    /// </summary>
    public abstract class NinjectModule : INinjectModule, IBindingRoot, IDisposable
    {
        /// <summary>
        /// The kernel the module is loaded into; set while and after it loads.
        /// </summary>
        public IKernel Kernel { get; private set; }

        public void OnLoad(IKernel kernel)
        {
            if (kernel == null)
            {
                throw new ArgumentNullException(nameof(kernel));
            }

            this.Kernel = kernel;
            this.Load();
        }

        /// <summary>
        /// Declares the module's bindings.
        /// </summary>
        public abstract void Load();

        public IBindingToSyntax<T> Bind<T>()
        {
            return this.KernelOrThrow().Bind<T>();
        }

        public IBindingToSyntax<T1> Bind<T1, T2>()
        {
            return this.KernelOrThrow().Bind<T1, T2>();
        }

        public IBindingToSyntax<T1> Bind<T1, T2, T3>()
        {
            return this.KernelOrThrow().Bind<T1, T2, T3>();
        }

        public IBindingToSyntax<object> Bind(params Type[] services)
        {
            return this.KernelOrThrow().Bind(services);
        }

        public IBindingToSyntax<T> Rebind<T>()
        {
            return this.KernelOrThrow().Rebind<T>();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            this.Kernel = null;
        }

        private IKernel KernelOrThrow()
        {
            if (this.Kernel == null)
            {
                throw new InvalidOperationException("The module is not loaded into a kernel.");
            }

            return this.Kernel;
        }
    }
}
