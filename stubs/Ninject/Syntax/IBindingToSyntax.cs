// Stand-in for Ninject (a small dependency-injection container), written from its callers in this repository.
namespace Ninject.Syntax
{
    using System;
    using Ninject.Activation;

    /// <summary>
    /// Chooses what a binding of <typeparamref name="T"/> resolves to.
    /// </summary>
    public interface IBindingToSyntax<T>
    {
        /// <summary>
        /// Resolves to a new instance of <typeparamref name="TImplementation"/>.
        /// </summary>
        IBindingWhenInNamedWithOrOnSyntax<TImplementation> To<TImplementation>() where TImplementation : T;

        /// <summary>
        /// Resolves to a new instance of the given type.
        /// </summary>
        IBindingWhenInNamedWithOrOnSyntax<T> To(Type implementation);

        /// <summary>
        /// Resolves to a new instance of the service type itself.
        /// </summary>
        IBindingWhenInNamedWithOrOnSyntax<T> ToSelf();

        /// <summary>
        /// Resolves always to the given value.
        /// </summary>
        IBindingWhenInNamedWithOrOnSyntax<TImplementation> ToConstant<TImplementation>(TImplementation value) where TImplementation : T;

        /// <summary>
        /// Resolves to what the method returns.
        /// </summary>
        IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method);
    }
}
