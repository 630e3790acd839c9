// Stand-in for Ninject (a small dependency-injection container), written from its callers in this repository.
namespace Ninject.Planning.Targets
{
    using System;
    using System.Reflection;

    /// <summary>
    /// The target of a constructor parameter.
    /// </summary>
    public class ParameterTarget : ITarget
    {
        public ParameterTarget(ParameterInfo site)
        {
            this.Site = site ?? throw new ArgumentNullException(nameof(site));
        }

        public ParameterInfo Site { get; }

        public string Name => this.Site.Name;

        public Type Type => this.Site.ParameterType;
    }
}
