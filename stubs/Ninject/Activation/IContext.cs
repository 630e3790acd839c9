// Stand-in for Ninject (a small dependency-injection container), written from its callers in this repository.
namespace Ninject.Activation
{
    using System;
    using System.Collections.Generic;
    using Ninject.Parameters;

    /// <summary>
    /// The request that is being resolved, as handed to a ToMethod callback.
    /// </summary>
    public interface IContext
    {
        /// <summary>
        /// The kernel that resolves the request.
        /// </summary>
        IKernel Kernel { get; }

        /// <summary>
        /// The requested service.
        /// </summary>
        Type Service { get; }

        /// <summary>
        /// The parameters given with the request and the binding.
        /// </summary>
        ICollection<IParameter> Parameters { get; }
    }
}
