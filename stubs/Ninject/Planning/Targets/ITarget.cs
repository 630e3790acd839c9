// Stand-in for Ninject (a small dependency-injection container), written from its callers in this repository.
namespace Ninject.Planning.Targets
{
    using System;

    /// <summary>
    /// A constructor parameter that receives an injected value.
    /// </summary>
    public interface ITarget
    {
        string Name { get; }

        Type Type { get; }
    }
}
