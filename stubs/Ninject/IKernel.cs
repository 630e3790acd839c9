// Stand-in for Ninject (a small dependency-injection container), written from its callers in this repository.
namespace Ninject
{
    using System;
    using Ninject.Modules;
    using Ninject.Parameters;
    using Ninject.Syntax;

    /// <summary>
    /// A container that holds bindings and creates the instances of the services bound in it.
    /// </summary>
    public interface IKernel : IBindingRoot, IDisposable
    {
        /// <summary>
        /// Loads the bindings of the given modules.
        /// </summary>
        void Load(params INinjectModule[] modules);

        /// <summary>
        /// Gets an instance of the service; throws an <see cref="ActivationException"/> if none can be created.
        /// </summary>
        object Get(Type service, params IParameter[] parameters);

        /// <summary>
        /// Gets an instance of the service, or null if the service is not bound and cannot be created.
        /// </summary>
        object TryGet(Type service, params IParameter[] parameters);
    }
}
