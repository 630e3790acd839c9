// Stand-in for Ninject (a small dependency-injection container), written from its callers in this repository.
namespace Ninject.Modules
{
    /// <summary>
    /// A set of bindings that is loaded into a kernel.
    /// </summary>
    public interface INinjectModule
    {
        /// <summary>
        /// Called by the kernel to load the module's bindings into it.
        /// </summary>
        void OnLoad(IKernel kernel);
    }
}
