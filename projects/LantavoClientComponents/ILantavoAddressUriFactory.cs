namespace De.Lantavo.Client.Common
{
  using System;

  /// <summary>
  /// Creates the service address for a connection setting.
  /// </summary>
  public interface ILantavoAddressUriFactory
  {
    /// <summary>
    /// Creates the address uri; null if the setting cannot be handled.
    /// </summary>
    Uri CreateAddressFor(ILantavoClientConnectionSettingReadOnly setting);
  }
}
