// Stand-in for Ninject (a small dependency-injection container), written from its callers in this repository.
namespace Ninject
{
    using System;

    /// <summary>
    /// Marks the constructor that the kernel uses to create an instance.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor, AllowMultiple = false, Inherited = true)]
    public class InjectAttribute : Attribute
    {
    }
}
