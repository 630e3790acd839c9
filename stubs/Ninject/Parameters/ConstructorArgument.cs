// Stand-in for Ninject (a small dependency-injection container), written from its callers in this repository.
namespace Ninject.Parameters
{
    using System;
    using Ninject.Planning.Targets;

    /// <summary>
    /// A value for the constructor parameter of the given name.
    /// </summary>
    public class ConstructorArgument : IParameter
    {
        private readonly object _value;

        public ConstructorArgument(string name, object value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            this.Name = name;
            this._value = value;
        }

        public string Name { get; }

        public bool AppliesTo(ITarget target)
        {
            return string.Equals(this.Name, target.Name, StringComparison.Ordinal);
        }

        public object GetValue(ITarget target)
        {
            return this._value;
        }
    }
}
