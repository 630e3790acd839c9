using System;
using System.Collections.Generic;
using System.ServiceModel.Channels;

namespace De.Lantavo.Client.Common
{
  /// <summary>
  /// This class is the entry point of the new client WCF layer.
  /// </summary>
  /// <remarks>Currently the plugin concept registers the concrete instances of the bindings.</remarks>
  public class LantavoDefaultBindingConfiguratorLocator : ILantavoBindingConfiguratorLocator
  {
    /// <summary>
    /// Gets the registered configurators.
    /// </summary>
    /// <value>The registered configurators.</value>
    private IDictionary<Type, object> RegisteredConfigurators { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="LantavoDefaultBindingConfiguratorLocator"/> class.
    /// </summary>
    public LantavoDefaultBindingConfiguratorLocator()
    {
      RegisteredConfigurators = new Dictionary<Type, object>();
    }

    #region ILantavoBindingConfiguratorLocator Members

    /// <summary>
    /// Registers the specified binding configurator.
    /// </summary>
    /// <typeparam name="T">the binding</typeparam>
    /// <typeparam name="U">the corresponding configurator which can create a binding instance for type the <see cref="ILantavoBindingConfigurator{T}"/></typeparam>
    public void Register<T, U>()
        where T : Binding
        where U : ILantavoBindingConfigurator<T>
    {
      Type bindingType = typeof(T);

      // U needs a public parameterless constructor. Each call creates a new instance, and
      // registering again for the same binding type replaces the earlier configurator.
      object instance = Activator.CreateInstance<U>();

      // save the instance of the configurator for the calculated type...
      RegisteredConfigurators[bindingType] = instance;
    }

    public ILantavoBindingConfigurator<T> GetConfiguratorFor<T>()
        where T : Binding
    {
      // we must cast the result because the compiler cannot do this (generic type specific)
      return (ILantavoBindingConfigurator<T>)RegisteredConfigurators[typeof(T)];
    }

    #endregion
  }
}
