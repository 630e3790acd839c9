namespace De.Lantavo.Client.Common
{
  using System;

  /// <summary>
  /// The connection setting that became active.
  /// </summary>
  public class ActiveConnectionSettingChangedEventArgs : EventArgs
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ActiveConnectionSettingChangedEventArgs"/> class.
    /// </summary>
    public ActiveConnectionSettingChangedEventArgs(ILantavoClientConnectionSettingReadOnly connectionSetting, bool logonRequired)
    {
      ConnectionSetting = connectionSetting;
      LogonRequired = logonRequired;
    }

    /// <summary>
    /// Gets the active connection setting; null if none.
    /// </summary>
    public ILantavoClientConnectionSettingReadOnly ConnectionSetting { get; }

    /// <summary>
    /// Gets whether a new log on is required.
    /// </summary>
    public bool LogonRequired { get; }
  }
}
