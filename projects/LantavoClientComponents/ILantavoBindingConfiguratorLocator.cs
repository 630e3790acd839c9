namespace De.Lantavo.Client.Common
{
  using System.ServiceModel.Channels;

  /// <summary>
  /// Keeps the binding configurator of each binding type.
  /// </summary>
  public interface ILantavoBindingConfiguratorLocator
  {
    /// <summary>
    /// Registers the configurator <typeparamref name="U"/> for the binding <typeparamref name="T"/>.
    /// </summary>
    void Register<T, U>()
      where T : Binding
      where U : ILantavoBindingConfigurator<T>;

    /// <summary>
    /// Gets the configurator registered for the binding <typeparamref name="T"/>.
    /// </summary>
    ILantavoBindingConfigurator<T> GetConfiguratorFor<T>()
      where T : Binding;
  }
}
