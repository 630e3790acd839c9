// Stand-in for Ninject (a small dependency-injection container), written from its callers in this repository.
namespace Ninject.Injection
{
    /// <summary>
    /// Calls a constructor with the resolved arguments.
    /// </summary>
    public delegate object ConstructorInjector(params object[] arguments);
}
