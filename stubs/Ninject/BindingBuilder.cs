// Stand-in for Ninject (a small dependency-injection container), written from its callers in this repository.
namespace Ninject
{
    using System;
    using Ninject.Activation;
    using Ninject.Parameters;
    using Ninject.Syntax;

    /// <summary>
    /// The fluent syntax that fills a <see cref="Binding"/>.
    /// </summary>
    internal sealed class BindingBuilder<T> : IBindingToSyntax<T>, IBindingWhenInNamedWithOrOnSyntax<T>
    {
        private readonly Binding _binding;

        public BindingBuilder(Binding binding)
        {
            this._binding = binding;
        }

        public IBindingWhenInNamedWithOrOnSyntax<TImplementation> To<TImplementation>() where TImplementation : T
        {
            this._binding.Implementation = typeof(TImplementation);
            return new BindingBuilder<TImplementation>(this._binding);
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> To(Type implementation)
        {
            this._binding.Implementation = implementation ?? throw new ArgumentNullException(nameof(implementation));
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> ToSelf()
        {
            this._binding.Implementation = this._binding.Services[0];
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<TImplementation> ToConstant<TImplementation>(TImplementation value) where TImplementation : T
        {
            this._binding.HasConstant = true;
            this._binding.Constant = value;
            return new BindingBuilder<TImplementation>(this._binding);
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method)
        {
            if (method == null)
            {
                throw new ArgumentNullException(nameof(method));
            }

            this._binding.Method = context => method(context);
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> InSingletonScope()
        {
            this._binding.IsSingleton = true;
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> InTransientScope()
        {
            this._binding.IsSingleton = false;
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> WithConstructorArgument(string name, object value)
        {
            this._binding.Parameters.Add(new ConstructorArgument(name, value));
            return this;
        }
    }
}
