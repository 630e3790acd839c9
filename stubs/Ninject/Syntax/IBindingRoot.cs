// Stand-in for Ninject (a small dependency-injection container), written from its callers in this repository.
namespace Ninject.Syntax
{
    using System;

    /// <summary>
    /// Declares bindings.
    /// </summary>
    public interface IBindingRoot
    {
        /// <summary>
        /// Starts a binding for the service.
        /// </summary>
        IBindingToSyntax<T> Bind<T>();

        /// <summary>
        /// Starts one binding for two services; they share its target (and its singleton).
        /// </summary>
        IBindingToSyntax<T1> Bind<T1, T2>();

        /// <summary>
        /// Starts one binding for three services; they share its target (and its singleton).
        /// </summary>
        IBindingToSyntax<T1> Bind<T1, T2, T3>();

        /// <summary>
        /// Starts one binding for the given services.
        /// </summary>
        IBindingToSyntax<object> Bind(params Type[] services);

        /// <summary>
        /// Removes the bindings of the service and starts a new one.
        /// </summary>
        IBindingToSyntax<T> Rebind<T>();
    }
}
