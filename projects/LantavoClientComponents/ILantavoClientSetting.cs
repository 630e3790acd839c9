namespace De.Lantavo.Client.Common
{
  using System;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using De.DorraRo;

  /// <summary>
  /// The client's persisted setting: its identity and its connection settings.
  /// </summary>
  public interface ILantavoClientSetting : INotifyPropertyChanged
  {
    Guid ClientId { get; }

    LantavoClientTypes ClientType { get; }

    ReadOnlyObservableCollection<ILantavoClientConnectionSettingReadOnly> ConnectionSettings { get; }

    ILantavoClientConnectionSettingReadOnly ActiveConnectionSetting { get; }

    bool ActiveConnectionSettingNullAllowed { get; }

    event EventHandler<ActiveConnectionSettingChangedEventArgs> ActiveConnectionSettingChanged;

    bool UpdateConnectionSetting(ILantavoClientConnectionSettingReadOnly newValues);

    bool SetConnectionSettingWorkingOffline(string settingDisplayName, bool workingOffline);
  }
}
