// Stand-in for Ninject (a small dependency-injection container), written from its callers in this repository.
namespace Ninject
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.ExceptionServices;
    using Ninject.Activation;
    using Ninject.Injection;
    using Ninject.Modules;
    using Ninject.Parameters;
    using Ninject.Planning.Targets;
    using Ninject.Syntax;

    /// <summary>
    /// The kernel: holds the bindings of its modules and creates their instances. A type
    /// without a binding is created from its constructor when it is a concrete class. The
    /// constructor marked [Inject] is used, else the one with the most parameters that can
    /// all be resolved. Singletons live until the kernel is disposed, which disposes them.
    /// </summary>
    public class StandardKernel : IKernel
    {
        #region Fields

        private readonly object _syncRoot = new object();
        private readonly Dictionary<Type, List<Binding>> _bindings = new Dictionary<Type, List<Binding>>();
        private readonly List<object> _activatedSingletons = new List<object>();
        private readonly HashSet<Type> _typesBeingCreated = new HashSet<Type>();
        private bool _disposed;

        #endregion

        #region Construction

        public StandardKernel(params INinjectModule[] modules)
        {
            this.Load(modules);
        }

        #endregion

        #region Bindings

        public void Load(params INinjectModule[] modules)
        {
            foreach (INinjectModule module in modules ?? new INinjectModule[0])
            {
                module.OnLoad(this);
            }
        }

        public IBindingToSyntax<T> Bind<T>()
        {
            return new BindingBuilder<T>(this.AddBinding(typeof(T)));
        }

        public IBindingToSyntax<T1> Bind<T1, T2>()
        {
            return new BindingBuilder<T1>(this.AddBinding(typeof(T1), typeof(T2)));
        }

        public IBindingToSyntax<T1> Bind<T1, T2, T3>()
        {
            return new BindingBuilder<T1>(this.AddBinding(typeof(T1), typeof(T2), typeof(T3)));
        }

        public IBindingToSyntax<object> Bind(params Type[] services)
        {
            if (services == null || services.Length == 0)
            {
                throw new ArgumentException("At least one service must be given.", nameof(services));
            }

            return new BindingBuilder<object>(this.AddBinding(services));
        }

        public IBindingToSyntax<T> Rebind<T>()
        {
            lock (this._syncRoot)
            {
                this._bindings.Remove(typeof(T));
            }

            return this.Bind<T>();
        }

        private Binding AddBinding(params Type[] services)
        {
            var binding = new Binding(services);
            lock (this._syncRoot)
            {
                foreach (Type service in services)
                {
                    if (!this._bindings.TryGetValue(service, out List<Binding> list))
                    {
                        list = new List<Binding>();
                        this._bindings.Add(service, list);
                    }

                    list.Add(binding);
                }
            }

            return binding;
        }

        #endregion

        #region Resolution

        public object Get(Type service, params IParameter[] parameters)
        {
            return this.Resolve(service, parameters, true);
        }

        public object TryGet(Type service, params IParameter[] parameters)
        {
            return this.Resolve(service, parameters, false);
        }

        private object Resolve(Type service, IParameter[] parameters, bool required)
        {
            if (service == null)
            {
                throw new ArgumentNullException(nameof(service));
            }

            lock (this._syncRoot)
            {
                if (this._disposed)
                {
                    throw new ObjectDisposedException(nameof(StandardKernel));
                }

                if (!this.CanResolve(service))
                {
                    if (required)
                    {
                        throw new ActivationException(string.Format("Error activating {0}: no matching bindings are available, and the type is not self-bindable.", service.FullName));
                    }

                    return null;
                }

                return this.ResolveCore(service, parameters ?? new IParameter[0]);
            }
        }

        private object ResolveCore(Type service, IList<IParameter> parameters)
        {
            if (service == typeof(IKernel) || service == typeof(StandardKernel))
            {
                return this;
            }

            if (!this._bindings.TryGetValue(service, out List<Binding> bindings) || bindings.Count == 0)
            {
                return this.CreateInstance(service, parameters);
            }

            if (bindings.Count > 1)
            {
                throw new ActivationException(string.Format("Error activating {0}: more than one matching bindings are available.", service.FullName));
            }

            Binding binding = bindings[0];
            if (binding.HasConstant)
            {
                return binding.Constant;
            }

            if (binding.IsSingleton && binding.HasInstance)
            {
                return binding.Instance;
            }

            List<IParameter> allParameters = parameters.Concat(binding.Parameters).ToList();
            object instance;
            if (binding.Method != null)
            {
                instance = binding.Method(new Context(this, service, allParameters));
            }
            else
            {
                instance = this.CreateInstance(binding.Implementation ?? service, allParameters);
            }

            if (binding.IsSingleton)
            {
                binding.Instance = instance;
                binding.HasInstance = true;
                this._activatedSingletons.Add(instance);
            }

            return instance;
        }

        private object CreateInstance(Type type, IList<IParameter> parameters)
        {
            if (!IsSelfBindable(type))
            {
                throw new ActivationException(string.Format("Error activating {0}: the type cannot be constructed.", type.FullName));
            }

            if (!this._typesBeingCreated.Add(type))
            {
                throw new ActivationException(string.Format("Error activating {0}: a cyclical dependency was detected.", type.FullName));
            }

            try
            {
                ConstructorInfo constructor = this.SelectConstructor(type, parameters);
                ParameterInfo[] sites = constructor.GetParameters();
                var arguments = new object[sites.Length];
                for (int i = 0; i < sites.Length; i++)
                {
                    arguments[i] = this.ResolveArgument(type, sites[i], parameters);
                }

                ConstructorInjector injector = constructor.Invoke;
                try
                {
                    return injector(arguments);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    throw;
                }
            }
            finally
            {
                this._typesBeingCreated.Remove(type);
            }
        }

        private object ResolveArgument(Type type, ParameterInfo site, IList<IParameter> parameters)
        {
            var target = new ParameterTarget(site);
            IParameter given = parameters.FirstOrDefault(p => p.AppliesTo(target));
            if (given != null)
            {
                return given.GetValue(target);
            }

            if (this.CanResolve(site.ParameterType))
            {
                // Constructor arguments apply to the requested instance only, not to its dependencies.
                return this.ResolveCore(site.ParameterType, new IParameter[0]);
            }

            if (site.HasDefaultValue)
            {
                return site.DefaultValue;
            }

            throw new ActivationException(string.Format("Error activating {0}: no value for the parameter {1} of type {2} of its constructor.", type.FullName, site.Name, site.ParameterType.FullName));
        }

        private ConstructorInfo SelectConstructor(Type type, IList<IParameter> parameters)
        {
            ConstructorInfo[] constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance);
            ConstructorInfo[] marked = constructors.Where(c => c.IsDefined(typeof(InjectAttribute), true)).ToArray();
            if (marked.Length > 1)
            {
                throw new ActivationException(string.Format("Error activating {0}: more than one constructor is marked [Inject].", type.FullName));
            }

            if (marked.Length == 1)
            {
                return marked[0];
            }

            ConstructorInfo best = constructors
                .Where(c => c.GetParameters().All(p => this.CanResolveArgument(p, parameters)))
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (best == null)
            {
                throw new ActivationException(string.Format("Error activating {0}: no public constructor can be satisfied.", type.FullName));
            }

            return best;
        }

        private bool CanResolveArgument(ParameterInfo site, IList<IParameter> parameters)
        {
            var target = new ParameterTarget(site);
            return parameters.Any(p => p.AppliesTo(target)) || this.CanResolve(site.ParameterType) || site.HasDefaultValue;
        }

        private bool CanResolve(Type service)
        {
            return service == typeof(IKernel)
                || service == typeof(StandardKernel)
                || (this._bindings.TryGetValue(service, out List<Binding> bindings) && bindings.Count > 0)
                || IsSelfBindable(service);
        }

        private static bool IsSelfBindable(Type type)
        {
            return type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type != typeof(string)
                && !typeof(Delegate).IsAssignableFrom(type);
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Disposes the singletons the kernel created, the last created first.
        /// </summary>
        public void Dispose()
        {
            List<object> singletons;
            lock (this._syncRoot)
            {
                if (this._disposed)
                {
                    return;
                }

                this._disposed = true;
                singletons = new List<object>(this._activatedSingletons);
                this._activatedSingletons.Clear();
                this._bindings.Clear();
            }

            singletons.Reverse();
            foreach (IDisposable disposable in singletons.OfType<IDisposable>().Distinct())
            {
                disposable.Dispose();
            }
        }

        #endregion
    }
}
