namespace De.Lantavo.Client.Common
{
  using System.Collections.ObjectModel;
  using System.ComponentModel;

  /// <summary>
  /// The values of one connection setting, read-only.
  /// </summary>
  public interface ILantavoClientConnectionSettingReadOnly : INotifyPropertyChanged
  {
    string DisplayName { get; }

    LantavoClientConnectionType ClientConnectionType { get; }

    string ServerHost { get; }

    uint ServerPort { get; }

    byte[] ServerMacAddress { get; }

    bool UseSecuredConnection { get; }

    LantavoLocalFileTransmissionMode LocalFileTransmissionMode { get; }

    ObservableCollection<LantavoClientTemplateSetting> TemplateSettings { get; }

    bool WorkingOffline { get; }

    bool IsColor { get; }

    string SoftwareVersion { get; }

    bool ServerIsOnline { get; }

    bool ServerIsConnectable { get; }
  }
}
