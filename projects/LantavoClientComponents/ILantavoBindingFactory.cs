namespace De.Lantavo.Client.Common
{
  using System.ServiceModel.Channels;

  /// <summary>
  /// Creates the binding for a connection setting.
  /// </summary>
  public interface ILantavoBindingFactory
  {
    /// <summary>
    /// Creates the binding; null if the setting cannot be handled.
    /// </summary>
    Binding CreateBindingFor(ILantavoClientConnectionSettingReadOnly setting);
  }
}
