// Stand-in for Ninject (a small dependency-injection container), written from its callers in this repository.
namespace Ninject
{
    using System;
    using System.Collections.Generic;
    using Ninject.Activation;
    using Ninject.Parameters;

    /// <summary>
    /// One binding: the services it serves, what it resolves to and its scope.
    /// </summary>
    internal sealed class Binding
    {
        public Binding(Type[] services)
        {
            this.Services = services;
            this.Parameters = new List<IParameter>();
        }

        public Type[] Services { get; }

        /// <summary>
        /// The type to construct; null when the binding has a constant or a method.
        /// </summary>
        public Type Implementation { get; set; }

        public Func<IContext, object> Method { get; set; }

        public bool HasConstant { get; set; }

        public object Constant { get; set; }

        public bool IsSingleton { get; set; }

        /// <summary>
        /// The one instance of a singleton binding, once created.
        /// </summary>
        public object Instance { get; set; }

        public bool HasInstance { get; set; }

        public List<IParameter> Parameters { get; }
    }
}
