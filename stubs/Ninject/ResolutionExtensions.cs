// Stand-in for Ninject (a small dependency-injection container), written from its callers in this repository.
namespace Ninject
{
    using Ninject.Parameters;

    /// <summary>
    /// The generic forms of <see cref="IKernel.Get"/> and <see cref="IKernel.TryGet"/>.
    /// </summary>
    public static class ResolutionExtensions
    {
        public static T Get<T>(this IKernel kernel, params IParameter[] parameters)
        {
            return (T)kernel.Get(typeof(T), parameters);
        }

        public static T TryGet<T>(this IKernel kernel, params IParameter[] parameters)
        {
            object instance = kernel.TryGet(typeof(T), parameters);
            return instance == null ? default(T) : (T)instance;
        }
    }
}
