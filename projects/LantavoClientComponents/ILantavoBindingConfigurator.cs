namespace De.Lantavo.Client.Common
{
  using System.ServiceModel.Channels;

  /// <summary>
  /// Creates and configures one kind of binding.
  /// </summary>
  /// <typeparam name="T">The binding.</typeparam>
  public interface ILantavoBindingConfigurator<out T>
    where T : Binding
  {
    /// <summary>
    /// Creates a binding configured for the given setting.
    /// </summary>
    T CreateAndConfigureBinding(ILantavoClientConnectionSettingReadOnly setting);
  }
}
