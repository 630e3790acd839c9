// Stand-in for Ninject (a small dependency-injection container), written from its callers in this repository.
namespace Ninject.Activation
{
    using System;
    using System.Collections.Generic;
    using Ninject.Parameters;

    /// <summary>
    /// The request being resolved.
    /// </summary>
    internal sealed class Context : IContext
    {
        public Context(IKernel kernel, Type service, ICollection<IParameter> parameters)
        {
            this.Kernel = kernel;
            this.Service = service;
            this.Parameters = parameters;
        }

        public IKernel Kernel { get; }

        public Type Service { get; }

        public ICollection<IParameter> Parameters { get; }
    }
}
