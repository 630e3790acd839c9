// Stand-in for Ninject (a small dependency-injection container), written from its callers in this repository.
namespace Ninject.Syntax
{
    /// <summary>
    /// Sets the scope and the constructor arguments of a binding.
    /// </summary>
    public interface IBindingWhenInNamedWithOrOnSyntax<T>
    {
        /// <summary>
        /// One instance for the kernel's lifetime.
        /// </summary>
        IBindingWhenInNamedWithOrOnSyntax<T> InSingletonScope();

        /// <summary>
        /// A new instance for every request (the default).
        /// </summary>
        IBindingWhenInNamedWithOrOnSyntax<T> InTransientScope();

        /// <summary>
        /// Passes the value to the constructor parameter of that name.
        /// </summary>
        IBindingWhenInNamedWithOrOnSyntax<T> WithConstructorArgument(string name, object value);
    }
}
