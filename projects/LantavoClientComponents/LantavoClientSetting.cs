/*
 * Keeps the client's persisted configuration: a list of named server connection settings, which
 * one is active, the client id and type, plus process-wide data, temp and setting file paths taken
 * from the application config. LoadFromFile and CreateFromDefault build an instance and then run a
 * fixed order of steps: DoApplyStaticData sets runtime-only values, the load or create hook starts
 * watchers or may add a default connection, and DoAdjustConnectionSettingsAndInstance repairs the
 * list, picks the active setting and applies config overrides. Afterwards callers edit connections
 * by display name through the public methods, which keep the list, the per-setting watchers and
 * the cached active display name in step. Changes are announced through PropertyChanged,
 * ClientSettingChanged and ActiveConnectionSettingChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Data.Linq;
using System.Linq;
using System.Xml.Serialization;
using De.Lantavo.Client.Common.Helpers;
using De.DorraRo;
using De.DorraRo.Localization;
using De.DorraRo.Model;
using De.Lantavo.Printer;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Net;
using System.Deployment.Application;
using System.Security.Principal;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Defines the base for all client settings that serves as a container for all necessary client-side configuration
    /// parameters that are intended to persist across client application runs.
    /// </summary>
    [DataContract]
    public abstract class LantavoClientSetting
        : ILantavoClientSetting, INotifyPropertyChanged
    {
        /// <summary>
        /// The name of the <see cref="ClientId"/> property.
        /// </summary>
        // ReSharper disable once UnusedMember.Global
        public const string ClientIdPropertyName = "ClientId";

        /// <summary>
        /// The name of the <see cref="ClientType"/> property.
        /// </summary>
        // ReSharper disable once UnusedMember.Global
        public const string ClientTypePropertyName = "ClientType";

        /// <summary>
        /// Name of the <see cref="ConnectionSettings"/> property.
        /// </summary>
        public const string ConnectionSettingsPropertyName = "ConnectionSettings";

        /// <summary>
        /// Name of the <see cref="ActiveConnectionSetting"/> property.
        /// </summary>
        public const string ActiveConnectionSettingPropertyName = "ActiveConnectionSetting";

        /// <summary>
        /// The name of the <see cref="WorkingScanOnly"/> property.
        /// </summary>
        // ReSharper disable once MemberCanBePrivate.Global
        public const string WorkingScanOnlyPropertyName = "WorkingScanOnly";

        /// <summary>
        /// Persisted list of all connection settings, stored under the contract name
        /// ClientConnectionSettings, so existing setting files depend on that name. Lookups,
        /// updates and removals all work on this list; it can come back null from a file that lacks
        /// the member, which DoAdjustConnectionSettingsAndInstance repairs.
        /// </summary>
        [DataMember(Name = "ClientConnectionSettings")]
        private ObservableCollection<ILantavoClientConnectionSettingReadOnly> _clientConnectionSettings;

        /// <summary>
        /// Persisted display name of the active connection, so that after a load the active entry
        /// can be found again by name. The ActiveConnectionSetting setter, RenameConnectionSetting
        /// and UpdateConnectionSetting refresh it.
        /// </summary>
        [DataMember(Name = "ActiveConnectionSettingDisplayName")]
        private string _activeConnectionSettingDisplayName;

        /// <summary>
        /// Runtime-only values set by DoApplyStaticData and not persisted: whether the server host
        /// is replaced by the local DNS host name, the deployment update host (null when not
        /// network deployed or not on Windows), and the assembly version handed to each connection
        /// watcher.
        /// </summary>
        private bool _overrideServerHost;
        private string _deploymentHost;
        private string _programVersion;
        /// <summary>
        /// Template for local connections, built by CreateLocalClientConnectionSetting and adjusted
        /// by the static data. It is copied into new settings and used by IsLocalConnection and as
        /// the fallback LocalFileTransmissionMode, and it is null until DoApplyStaticData runs, so
        /// those paths need the factory sequence first.
        /// </summary>
        private ILantavoClientConnectionSettingReadOnly _localClientConnectionSetting;
        /// <summary>
        /// Maps each connection setting object to the watcher started for it;
        /// DoRemoveConnectionSetting stops and drops the watcher together with its setting. Not
        /// persisted, hence recreated in OnDeserializedMethod.
        /// </summary>
        private Dictionary<ILantavoClientConnectionSettingReadOnly, LantavoClientConnectionWatcher> _clientConnectionToConnectionWatcherDictionary;
        /// <summary>
        /// Static, so shared by every derived setting type in the process: the first
        /// DetermineBasicData call fixes the static paths and later calls only trace differences.
        /// </summary>
        private static bool _staticPropertiesInitialized;
        private Guid _clientId;
        private LantavoClientTypes _clientType;
        /// <summary>
        /// Read-only view over _clientConnectionSettings handed out to observers; it is not
        /// persisted and stays null after deserialization until
        /// DoAdjustConnectionSettingsAndInstance rebuilds it.
        /// </summary>
        private ReadOnlyObservableCollection<ILantavoClientConnectionSettingReadOnly> _connectionSettings;
        private ILantavoClientConnectionSettingReadOnly _activeConnectionSetting;

        /// <summary>
        /// Gets the data needed to initialize the setting from outside.
        /// </summary>
        public abstract LantavoClientSettingStaticData GetExternalInitializationData();

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoClientSetting"/> class, that will be the data contracted by the
        /// other derived setting classes within the client hierarchy.
        /// </summary>
        /// <remarks>
        /// We  explicitly do not set any property here because the whole object graph is sometime
        /// serialized not via default constructor, but via 'GetUninitializedObject', which doesn't run any constructor
        /// at all ('Microsoft .NET Framework (4): BinaryFormatter Serializes and Deserializes "uninitialized Graph"').
        /// </remarks>
        protected LantavoClientSetting()
        {
            // These are field writes, so no notifications fire; they run only for instances built
            // with new, as in CreateFromDefault, and loaded instances must get the same state
            // elsewhere.
            _clientId = Guid.Empty;
            _clientType = LantavoClientTypes.Invalid;
            _clientConnectionSettings = new ObservableCollection<ILantavoClientConnectionSettingReadOnly>();
            // The wrapper shares the underlying list, so adds and removals on
            // _clientConnectionSettings appear in ConnectionSettings together with their
            // collection notifications.
            _connectionSettings = new ReadOnlyObservableCollection<ILantavoClientConnectionSettingReadOnly>(_clientConnectionSettings);
            _activeConnectionSetting = null;
            _clientConnectionToConnectionWatcherDictionary = new Dictionary<ILantavoClientConnectionSettingReadOnly, LantavoClientConnectionWatcher>();
        }

        /// <summary>
        /// Called when the ocject was deserialized and its state restored.
        /// </summary>
        /// <param name="context">The streaming context contains the source and destination of the serialized stream associated with the object.</param>
        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            // Deserialization skips the constructor and would leave this dictionary null; without
            // recreating it, AddClientConnectionWatcherFor fails when
            // UpdateFromDefaultDataAfterLoad starts watchers for the loaded settings.
            _clientConnectionToConnectionWatcherDictionary = new Dictionary<ILantavoClientConnectionSettingReadOnly, LantavoClientConnectionWatcher>();
        }

        #region Properties and fields

        /// <summary>
        /// Unique identifier of the client.
        /// </summary>
        [DataMember]
        public Guid ClientId
        {
            get { return _clientId; }
            set
            {
                // ReSharper disable once InvertIf
                if (_clientId != value)
                {
                    // Only a real change is stored and announced, so assigning the same id twice
                    // raises nothing; a change also raises ClientSettingChanged through
                    // OnPropertyChanged.
                    _clientId = value;
                    OnPropertyChanged(ClientIdPropertyName);
                }
            }
        }

        /// <summary>
        /// Type of the client.
        /// </summary>
        [DataMember]
        public LantavoClientTypes ClientType
        {
            get { return _clientType; }
            set
            {
                // ReSharper disable once InvertIf
                if (_clientType != value)
                {
                    // DoApplyStaticData and AdjustInstance go through this setter, so their type
                    // changes raise ClientSettingChanged and PropertyChanged as well.
                    _clientType = value;
                    OnPropertyChanged(ClientTypePropertyName);
                }
            }
        }

        /// <summary>
        /// Known connection settings to connect to an Server.
        /// </summary>
        public ReadOnlyObservableCollection<ILantavoClientConnectionSettingReadOnly> ConnectionSettings
        {
            get { return _connectionSettings; }
            private set
            {
                // ReSharper disable once InvertIf
                if (!ReferenceEquals(_connectionSettings, value))
                {
                    // Compared by reference, so a new wrapper over the same list still counts as a
                    // change and is announced.
                    _connectionSettings = value;
                    OnPropertyChanged(ConnectionSettingsPropertyName); // <= notifies all derived settings!
                }
            }
        }

        /// <summary>
        /// Current connection setting which the user is trying to connect or is connected to
        /// the Server's Service network endpoint.
        /// </summary>
        public ILantavoClientConnectionSettingReadOnly ActiveConnectionSetting
        {
            get { return _activeConnectionSetting; }
            private set
            {
                // ReSharper disable once InvertIf
                if (!ReferenceEquals(_activeConnectionSetting, value))
                {
                    // try to minimize notifications to prevent lazy observers from unnecessary action
                    var wsoWas = WorkingScanOnly; // maybe there is a more elegant way to deal with the dependent property

                    // Compared by reference above: assigning the same setting object again raises
                    // nothing even if its values changed; value changes are reported by the update
                    // methods instead.
                    _activeConnectionSetting = value;
                    // The display name is cached so the active choice is saved with the setting; a
                    // null active setting stores null.
                    _activeConnectionSettingDisplayName = _activeConnectionSetting == null
                                                            ? null
                                                            : _activeConnectionSetting.DisplayName;

                    var wsoIs = WorkingScanOnly; // maybe there is a more elegant way to deal with the dependent property

                    // Notification order: ActiveConnectionSettingChanged with a new logon
                    // required, ClientSettingChanged and PropertyChanged for the active setting,
                    // then PropertyChanged for WorkingScanOnly only when the active setting moved
                    // onto or off the scan-only entry, which raises ClientSettingChanged once
                    // more.
                    OnPropertyChanged(ActiveConnectionSettingPropertyName); // <= notifies all derived settings!

                    // maybe there is a more elegant way to deal with the dependent property
                    if (wsoWas != wsoIs) OnPropertyChanged(WorkingScanOnlyPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the attribute <see cref="ActiveConnectionSetting"/> may be <c>null</c> when
        /// a logon is initiated (by something else than the user, thus no username and password have to be set).
        /// </summary>
        public bool ActiveConnectionSettingNullAllowed { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the application shall run scan-only, i.e. the
        /// purpose of the application client is a scan station (and its connections work this way only),
        /// implying that the user will not be able to use any printer queues on the Service.
        /// </summary>
        [IgnoreDataMember]
        public bool WorkingScanOnly
        {
            get
            {
                // True only while the active setting has exactly the display name <Standalone:
                // scan-only>; a null active setting or any other name, even one differing only in
                // case, gives false. SetWorkingScanOnly and EnableWorkingScanOnly create the entry
                // with that name.
                return ((_activeConnectionSetting == null) ? null : _activeConnectionSetting.DisplayName) == "<Standalone: scan-only>";
            }
        }

        /// <summary>
        /// Gets the absolut and extended Path to the Data folder.
        /// </summary>
        public static String DataDirectoryPath { get; private set; }

        /// <summary>
        /// Gets the absolut and extended path to the temp folder.
        /// </summary>
        public static String TempDirectoryPath { get; private set; }

        /// <summary>
        /// Gets the path to the setting files (VisualSetting and ClientSetting).
        /// </summary>
        public static String SettingFilePath { get; private set; }

        /// <summary>
        /// Gets a value indicating whether we want to load <see cref="LantavoVisualSetting"/> or <see cref="LantavoClientSetting{Setting}"/>
        /// from an existing file. If we do not want so, a new instance with default will be chreated.
        /// </summary>
        public static Boolean SettingLoadFile { get; private set; }

        #endregion

        #region Events and notification

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Occurs when anything within the client setting has changed.
        /// </summary>
        public event EventHandler<EventArgs> ClientSettingChanged;

        /// <summary>
        /// Occurs when the active connection setting or its values have changed.
        /// </summary>
        public event EventHandler<ActiveConnectionSettingChangedEventArgs> ActiveConnectionSettingChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event and the dependent events.
        /// </summary>
        /// <param name="propertyName">The name of the changed property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // A change of the active setting through the property always asks for a new logon;
            // RenameConnectionSetting and UpdateConnectionSetting bypass this path to report their
            // own newLogonRequired value.
            if (propertyName == ActiveConnectionSettingPropertyName)
            {
                OnActiveConnectionSettingChanged(ActiveConnectionSetting, true);
            }

            // Changes reported under the name CopyCounter are kept out of ClientSettingChanged and
            // raise only PropertyChanged.
            if (propertyName != "CopyCounter")
            {
                OnClientSettingChanged();
            }

            // PropertyChanged comes last, so handlers of the dependent events have already run
            // when PropertyChanged handlers see the change.
            LantavoNewToolsPortable.Raise(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the <see cref="ClientSettingChanged"/> event.
        /// </summary>
        protected void OnClientSettingChanged()
        {
            LantavoNewToolsPortable.Raise(ClientSettingChanged, this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="ActiveConnectionSettingChanged"/> event.
        /// </summary>
        /// <param name="activeConnectionSetting">The active connection setting.</param>
        /// <param name="newLogonRequired">Whether a new logon is required.</param>
        protected void OnActiveConnectionSettingChanged(ILantavoClientConnectionSettingReadOnly activeConnectionSetting, bool newLogonRequired)
        {
            LantavoNewToolsPortable.Raise(ActiveConnectionSettingChanged, this, new ActiveConnectionSettingChangedEventArgs(activeConnectionSetting, newLogonRequired));
        }

        #endregion

        #region Connection settings

        /// <summary>
        /// Determines whether a connection setting with the given display name exists.
        /// </summary>
        [LantavoTraceEntryExit]
        public bool ContainsConnectionSetting(string settingDisplayName)
        {
            return DoContainsConnectionSetting(settingDisplayName);
        }

        /// <summary>
        /// Gets the connection setting with the given display name.
        /// </summary>
        [LantavoTraceEntryExit]
        public ILantavoClientConnectionSettingReadOnly GetConnectionSetting(string settingDisplayName)
        {
            return DoGetConnectionSetting(settingDisplayName);
        }

        /// <summary>
        /// Renames the connection setting with the given display name.
        /// </summary>
        [LantavoTraceEntryExit]
        public bool RenameConnectionSetting(string settingDisplayName, string newDisplayName)
        {
            // Validation runs before the lookup: a blank new name throws ArgumentException and,
            // when the name actually changes, a name already used by any entry throws
            // DuplicateKeyException, even if settingDisplayName itself does not exist. Renaming to
            // the same name skips the duplicate check and changes nothing.
            DoEnsureValidConnectionSettingDisplayName(newDisplayName, newDisplayName != settingDisplayName);

            var setting = DoGetConnectionSetting(settingDisplayName);
            if (setting != null && setting.DisplayName != newDisplayName)
            {
                setting.DisplayName = newDisplayName;
                if (ReferenceEquals(ActiveConnectionSetting, setting))
                {
                    // Only the cached name and the active-changed event need refreshing; a rename
                    // leaves host, port and protocol alone, so no new logon is asked for.
                    _activeConnectionSettingDisplayName = ActiveConnectionSetting.DisplayName;
                    OnActiveConnectionSettingChanged(ActiveConnectionSetting, false);
                }
                OnClientSettingChanged();
            }
            // Returns whether the old name was found, also when the new name equalled the old one
            // and nothing changed.
            return setting != null;
        }

        /// <summary>
        /// Updates the connection setting having the display name of the given values.
        /// </summary>
        public bool UpdateConnectionSetting(ILantavoClientConnectionSettingReadOnly newValues)
        {
            // Uses the values' own display name as the key, so the duplicate-name check in the
            // other overload is skipped and the call updates the entry of that name or adds it.
            return UpdateConnectionSetting(newValues.DisplayName, newValues);
        }

        /// <summary>
        /// Updates (or adds) the connection setting with the given display name.
        /// </summary>
        /// <returns><c>true</c> if the connection setting existed already.</returns>
        [LantavoTraceEntryExit]
        public bool UpdateConnectionSetting(string settingDisplayName, ILantavoClientConnectionSettingReadOnly newValues)
        {
            if (newValues == null) throw new ArgumentNullException("newValues");

            // The duplicate check runs only when the values carry another name than the one looked
            // up, that is, when the update also renames.
            DoEnsureValidConnectionSettingDisplayName(newValues.DisplayName, newValues.DisplayName != settingDisplayName);

            var setting = DoGetConnectionSetting(settingDisplayName);
            var existed = setting != null;

            // When the stored entry already holds equal values nothing happens and no event fires;
            // the return value still tells whether it existed.
            if (!LantavoClientConnectionSetting.ValueEquals(setting, newValues))
            {
                if (setting == null)
                {
                    // A missing entry is created under settingDisplayName, added to the list and
                    // gets its watcher started before the values are copied in, so below it is
                    // compared as a fresh default object.
                    setting = new LantavoClientConnectionSetting { DisplayName = settingDisplayName };
                    _clientConnectionSettings.Add(setting);
                    AddClientConnectionWatcherFor(setting);
                }

                // A new logon is needed only if secure mode, host, port or connection type
                // changes; for example moving the port from 9888 to 9889 gives true, while
                // changing only the MAC address gives false.
                var newLogonRequired = setting.UseSecuredConnection != newValues.UseSecuredConnection
                                       || setting.ServerHost != newValues.ServerHost
                                       || setting.ServerPort != newValues.ServerPort
                                       || setting.ClientConnectionType != newValues.ClientConnectionType;

                setting.UpdateFrom(newValues);

                if (ReferenceEquals(ActiveConnectionSetting, setting))
                {
                    // The cached display name is refreshed in case the copied values renamed the
                    // active entry.
                    _activeConnectionSettingDisplayName = ActiveConnectionSetting.DisplayName;
                    OnActiveConnectionSettingChanged(ActiveConnectionSetting, newLogonRequired);
                }
                OnClientSettingChanged();
            }
            return existed;
        }

        /// <summary>
        /// Starts a watcher for the entry with the current program version and a ten-second
        /// TimeSpan and records it for later stopping; a null entry is ignored. Dictionary.Add
        /// throws for an entry that already has a watcher, so each entry may pass through here only
        /// once, and _programVersion must be set by DoApplyStaticData beforehand or the watcher
        /// receives null.
        /// </summary>
        private void AddClientConnectionWatcherFor(LantavoClientConnectionSetting setting)
        {
            if (setting != null)
            {
                var watcher = new LantavoClientConnectionWatcher(setting, _programVersion, TimeSpan.FromSeconds(10));
                watcher.Start();
                _clientConnectionToConnectionWatcherDictionary.Add(setting, watcher);
            }
        }

        /// <summary>
        /// Removes the connection setting with the given display name.
        /// </summary>
        [LantavoTraceEntryExit]
        public bool RemoveConnectionSetting(string settingDisplayName)
        {
            // An unknown name gives a null entry, which DoRemoveConnectionSetting reports as
            // false.
            var setting = DoGetConnectionSetting(settingDisplayName);
            return DoRemoveConnectionSetting(setting);
        }

        /// <summary>
        /// Sets the connection setting with the given display name as the active one.
        /// </summary>
        [LantavoTraceEntryExit]
        public void SetActiveConnectionSetting(string settingDisplayName)
        {
            // An unknown name makes the active setting null, regardless of
            // ActiveConnectionSettingNullAllowed.
            var setting = DoGetConnectionSetting(settingDisplayName);
            ActiveConnectionSetting = setting;
        }

        /// <summary>
        /// Creates a new connection setting (not yet added) with a display name not in use yet.
        /// </summary>
        [LantavoTraceEntryExit]
        public LantavoClientConnectionSetting CreateNewConnectionSetting(string displayNamePrefix)
        {
            string displayName;
            // A null prefix falls back to the localized label for connections in the current
            // culture.
            var prefix = displayNamePrefix
                         ?? LantavoLocalizationExtensions.GetLocalizedStringForEnum(LantavoLocalization.CurrentCulture.Culture,
                                                                                LantavoTagType.Connection,
                                                                                LantavoLocalizationPurpose.Label,
                                                                                LantavoLocalizationContext.Default);
            // Decrementing before the concatenation yields names prefix-1, prefix-2 and so on:
            // with prefix Connection and an existing Connection-1, the loop tries Connection-1,
            // then returns Connection-2.
            var number = 0;
            do
            {
                displayName = prefix + (--number);
            }
            while (DoContainsConnectionSetting(displayName));

            // The new entry copies the local template and is neither added to the list nor
            // watched.
            return new LantavoClientConnectionSetting(_localClientConnectionSetting) { DisplayName = displayName };
        }

        /// <summary>
        /// Sets whether the connection setting with the given display name works offline.
        /// </summary>
        [LantavoTraceEntryExit]
        public bool SetConnectionSettingWorkingOffline(string settingDisplayName, bool workingOffline)
        {
            // An unknown name returns false; a value equal to the current one returns true without
            // any event. For the active entry, switching offline mode asks for a new logon.
            var setting = DoGetConnectionSetting(settingDisplayName);
            if (setting != null && setting.WorkingOffline != workingOffline)
            {
                setting.WorkingOffline = workingOffline;
                if (ReferenceEquals(ActiveConnectionSetting, setting))
                {
                    OnActiveConnectionSettingChanged(ActiveConnectionSetting, true);
                }
                OnClientSettingChanged();
            }
            return setting != null;
        }

        /// <summary>
        /// Activates (or removes) the scan-only connection setting.
        /// </summary>
        [LantavoTraceEntryExit]
        public void SetWorkingScanOnly(bool workingScanOnly)
        {
            // true creates the scan-only entry if needed and activates it; false passes null,
            // which removes it and moves the active setting as DoRemoveConnectionSetting decides.
            PrepareLocalOfflineConnection("<Standalone: scan-only>", workingScanOnly ? true : (bool?)null);
        }

        /// <summary>
        /// Provides (without activating) or removes the scan-only connection setting.
        /// </summary>
        [LantavoTraceEntryExit]
        public void EnableWorkingScanOnly(bool enableScanOnly)
        {
            // true makes sure the scan-only entry exists but leaves the active setting alone;
            // false removes it just like SetWorkingScanOnly(false).
            PrepareLocalOfflineConnection("<Standalone: scan-only>", enableScanOnly ? false : (bool?)null);
        }

        /// <summary>
        /// Prepares a local offline connection setting with the given display name; if <paramref name="prepareActive"/>
        /// is <c>null</c>, the connection setting is removed instead.
        /// </summary>
        [LantavoTraceEntryExit]
        public ILantavoClientConnectionSettingReadOnly PrepareLocalOfflineConnection(string settingDisplayName, bool? prepareActive)
        {
            // Three cases: a value ensures the entry exists and is offline, activating it only for
            // true; null removes it if present. Returns the prepared entry, null after a
            // successful removal or when there was nothing to remove, and the still present entry
            // if removal failed.
            var setting = DoGetConnectionSetting(settingDisplayName);

            if (prepareActive.HasValue)
            {
                if (setting != null)
                {
                    // An existing entry keeps its other values; only offline mode is forced, and
                    // no event is raised for it.
                    setting.WorkingOffline = true;
                }
                else
                {
                    // Only blankness is checked, since the lookup above already found no
                    // LantavoClientConnectionSetting with this name.
                    DoEnsureValidConnectionSettingDisplayName(settingDisplayName, false);
                    // New entries copy the local template but are forced to the local connection
                    // type and offline mode.
                    setting = new LantavoClientConnectionSetting(_localClientConnectionSetting)
                    {
                        DisplayName = settingDisplayName,
                        ClientConnectionType = LantavoClientConnectionType.Local,
                        WorkingOffline = true
                    };
                    _clientConnectionSettings.Add(setting);
                    OnClientSettingChanged();
                }

                if (prepareActive.Value)
                {
                    // Activation goes through the property setter, so the active-changed events
                    // and possibly the WorkingScanOnly notification fire.
                    ActiveConnectionSetting = setting;
                }
            }
            else if (setting != null)
            {
                // Removing an active entry first moves the active setting, as described at
                // DoRemoveConnectionSetting.
                if (DoRemoveConnectionSetting(setting))
                {
                    setting = null;
                }
                else
                {
                    LantavoTracer.TraceError("Local client connection setting couldn't be removed: {0}.", setting);
                }
            }
            return setting;
        }

        /// <summary>
        /// Updates the setting after it has been loaded from file.
        /// </summary>
        protected virtual void UpdateFromDefaultDataAfterLoad(AppSettingsReader reader)
        {
            // Watchers are not persisted, so each loaded entry gets one started here; this relies
            // on DoApplyStaticData having set _programVersion and on OnDeserializedMethod having
            // recreated the dictionary.
            if (_clientConnectionSettings != null)
            {
                foreach (LantavoClientConnectionSetting setting in _clientConnectionSettings)
                {
                    AddClientConnectionWatcherFor(setting);
                }
            }
        }

        /// <summary>
        /// Updates the setting after it has been created from default.
        /// </summary>
        protected virtual void UpdateFromDefaultDataAfterCreate(AppSettingsReader reader)
        {
            // Called only from CreateFromDefault, before DoAdjustConnectionSettingsAndInstance;
            // the true flag lets the default connection take the found server host as its display
            // name and become the active one.
            DoUpdateDefaultConnectionSettingFromDefaultData(reader, true);
        }

        /// <summary>
        /// Adjusts the instance by the values of the config file.
        /// </summary>
        protected virtual void AdjustInstance(AppSettingsReader reader)
        {
            // Config values default to the current ones, so missing keys leave ClientId and
            // ClientType as they are; a differing config value wins and is traced as a warning.
            var clientId = reader.ReadNonEnumValue(ClientIdPropertyName, ClientId);
            var clientType = reader.ReadEnumValue(ClientTypePropertyName, ClientType);

            if (ClientId != clientId)
            {
                LantavoTracer.TraceWarning("By config file: Changing {0} to '{1}' from '{2}'.", ClientIdPropertyName, clientId, ClientId);
                ClientId = clientId;
            }

            if (ClientType != clientType)
            {
                LantavoTracer.TraceWarning("By config file: Changing {0} to '{1}' from '{2}'.", ClientTypePropertyName, clientType, ClientType);
                // ActiveConnectionSettingNullAllowed was derived from the static data's type in
                // DoApplyStaticData and is not recalculated after this change.
                ClientType = clientType;
            }

            if (ConnectionSettings != null)
            {
                foreach (var setting in ConnectionSettings.OfType<LantavoClientConnectionSetting>())
                {
                    // Entries whose transmission mode is Undefined take the local template's mode,
                    // which is Direct unless the static data adjusted the template.
                    if (setting != null && setting.LocalFileTransmissionMode == LantavoLocalFileTransmissionMode.Undefined)
                    {
                        setting.LocalFileTransmissionMode = _localClientConnectionSetting.LocalFileTransmissionMode;
                        LantavoTracer.TraceWarning("{0} had to be changed from {1} to {2} in ConnectionSetting with name '{3}'.",
                                               "LocalFileTransmissionMode",
                                               LantavoLocalFileTransmissionMode.Undefined,
                                               _localClientConnectionSetting.LocalFileTransmissionMode,
                                               setting.DisplayName);
                    }
                }
            }
        }

        private bool IsLocalConnection(ILantavoClientConnectionSettingReadOnly setting)
        {
            // An entry counts as local only if host and port match the local template and its type
            // is Local; an entry with the template's host but another port does not match.
            return setting != null
                   && setting.ServerHost == _localClientConnectionSetting.ServerHost
                   && setting.ServerPort == _localClientConnectionSetting.ServerPort
                   && setting.ClientConnectionType == LantavoClientConnectionType.Local;
        }

        private bool DoRemoveConnectionSetting(ILantavoClientConnectionSettingReadOnly setting)
        {
            var removed = false;

            if (setting != null)
            {
                // The active entry is replaced before it leaves the list, so observers of the
                // active-change events still find it there. If null is not allowed, the first
                // other entry becomes active; removing the only entry then leaves null and traces
                // it.
                if (ReferenceEquals(ActiveConnectionSetting, setting))
                {
                    if (ActiveConnectionSettingNullAllowed)
                    {
                        ActiveConnectionSetting = null;
                    }
                    else
                    {
                        ActiveConnectionSetting = _clientConnectionSettings.FirstOrDefault(s => !ReferenceEquals(s, setting));
                        if (ActiveConnectionSetting == null)
                        {
                            LantavoTracer.TraceThisCannotHappen("ActiveConnectionSetting is null. (was: {0})", setting);
                        }
                    }
                }

                // After a successful removal the watcher is stopped and dropped and
                // ClientSettingChanged raised; null input or an entry not in the list gives false.
                if (_clientConnectionSettings.Remove(setting))
                {
                    LantavoClientConnectionWatcher watcher;
                    if (_clientConnectionToConnectionWatcherDictionary.TryGetValue(setting, out watcher))
                    {
                        watcher.Stop();
                        _clientConnectionToConnectionWatcherDictionary.Remove(setting);
                    }
                    removed = true;
                    OnClientSettingChanged();
                }
            }
            return removed;
        }

        /// <summary>
        /// Blank names throw ArgumentException; with checkExistence, any entry of exactly the same
        /// name throws DuplicateKeyException. This check sees every entry in the list, while
        /// DoGetConnectionSetting sees only LantavoClientConnectionSetting instances.
        /// </summary>
        private void DoEnsureValidConnectionSettingDisplayName(string settingDisplayName, bool checkExistence)
        {
            if (String.IsNullOrWhiteSpace(settingDisplayName))
            {
                throw new ArgumentException("The DisplayName is null, or empty, or consists of white-space characters only.", "settingDisplayName");
            }

            if (checkExistence && _clientConnectionSettings.Any(s => s.DisplayName == settingDisplayName))
            {
                throw new DuplicateKeyException(settingDisplayName, LantavoNewToolsPortable.ExceptionFormat("The DisplayName '{0}' already exists.", settingDisplayName));
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on DisplayName among LantavoClientConnectionSetting entries
        /// only; no match gives null. The last argument traces a should-not-happen message naming
        /// the display name when several entries share it.
        /// </summary>
        private LantavoClientConnectionSetting DoGetConnectionSetting(string settingDisplayName)
        {
            return LantavoNewToolsPortable.SingleOrFirstOrDefault(
                _clientConnectionSettings.OfType<LantavoClientConnectionSetting>(),
                s => s.DisplayName == settingDisplayName,
                s => LantavoTracer.TraceThisCannotHappen("More than one client connection setting has {0}.",
                                                     LantavoNewToolsPortable.GetMemberNameAndValue(s, x => x.DisplayName)));
        }

        private bool DoContainsConnectionSetting(string settingDisplayName)
        {
            return DoGetConnectionSetting(settingDisplayName) != null;
        }

        /// <summary>
        /// Must run before watchers start or the list is adjusted: it builds the local template and
        /// lets staticData.AdjustConnectionSetting modify it, copies the host-override flag, gives
        /// an instance with an empty ClientId a new one, and forces ClientType to the static data's
        /// type.
        /// </summary>
        private void DoApplyStaticData(LantavoClientSettingStaticData staticData)
        {
            var localSetting = CreateLocalClientConnectionSetting();
            if (staticData.AdjustConnectionSetting != null) staticData.AdjustConnectionSetting(localSetting);
            _localClientConnectionSetting = localSetting;
            _overrideServerHost = staticData.OverrideHost;

            if (ClientId == Guid.Empty)
            {
                ClientId = Guid.NewGuid();
                LantavoTracer.TraceWarning("Changed empty {0} to '{1}'.", ClientIdPropertyName, ClientId);
            }

            if (ClientType != staticData.ClientType)
            {
                LantavoTracer.TraceWarning("Changing {0} to '{1}' from '{2}'.", ClientTypePropertyName, staticData.ClientType, ClientType);
                ClientType = staticData.ClientType;
            }

            // Null may be active for scan stations, printer services and installers; HasFlag means
            // a combined type carrying any one of these flags qualifies.
            ActiveConnectionSettingNullAllowed = ClientType.HasFlag(LantavoClientTypes.ScanStation)
                                                 || ClientType.HasFlag(LantavoClientTypes.PrinterService)
                                                 || ClientType.HasFlag(LantavoClientTypes.Installer);

            // The version is read from the assembly of the concrete derived type, which need not
            // be this assembly.
            _programVersion = GetType().Assembly.GetName().Version.ToString();
            // ClickOnce deployments (System.Deployment) exist on Windows only.
            _deploymentHost = LantavoNewTools.IsWindows() ? DetermineClickOnceDeploymentHost() : null;
        }

        /// <summary>
        /// Repairs the list after load or create and picks the active entry, in this order: rebuild
        /// the list and its view, add a default connection if the list is empty or move the first
        /// entry's host when overriding, force the scan-only entry offline, choose the active
        /// entry, handle the demo printer, and finally run AdjustInstance.
        /// </summary>
        [LantavoTraceEntryExit]
        private void DoAdjustConnectionSettingsAndInstance(AppSettingsReader reader)
        {
            // A setting file without the connection member leaves the list null after
            // deserialization.
            if (_clientConnectionSettings == null)
            {
                _clientConnectionSettings = new ObservableCollection<ILantavoClientConnectionSettingReadOnly>();
            }
            // Always a new wrapper, so ConnectionSettings observers are notified on both the load
            // and the create path.
            ConnectionSettings = new ReadOnlyObservableCollection<ILantavoClientConnectionSettingReadOnly>(_clientConnectionSettings);

            var settings = _clientConnectionSettings.OfType<LantavoClientConnectionSetting>().ToArray();
            if (!settings.Any())
            {
                // With false, a default is added only when null may not be active, so scan
                // stations and similar clients can keep an empty list.
                DoUpdateDefaultConnectionSettingFromDefaultData(reader, false);
            }
            else if (_overrideServerHost)
            {
                // Only the first stored entry gets the overridden host, and it keeps its display
                // name.
                DoAdjustServerHost(reader, settings.First(), false);
            }

            var scanOnlySetting = DoGetConnectionSetting("<Standalone: scan-only>");
            if (scanOnlySetting != null)
            {
                // The scan-only entry is forced offline on every start, whatever was stored.
                scanOnlySetting.WorkingOffline = true;
            }

            if (scanOnlySetting != null && ClientType.HasFlag(LantavoClientTypes.ScanStation))
            {
                // A scan station with a scan-only entry always starts scan-only, ignoring the
                // stored and the configured active name.
                ActiveConnectionSetting = scanOnlySetting;
            }
            else
            {
                // The config key ActiveConnectionSetting overrides the stored name; if neither
                // names an existing entry, the active setting becomes null.
                _activeConnectionSettingDisplayName = reader.ReadNonEnumValue(ActiveConnectionSettingPropertyName, _activeConnectionSettingDisplayName);
                SetActiveConnectionSetting(_activeConnectionSettingDisplayName);
            }

            // The demo printer step runs after activation, so it can replace the active entry
            // chosen above.
            DoAdjustConnectionSettingsForDemoPrinter();
            AdjustInstance(reader);
        }

        /// <summary>
        /// Removes local demo entries kept from earlier runs; then, only on scan stations whose
        /// application base directory has a DemoPrinter folder holding exactly one readable printer
        /// file with a host printer, recreates a demo entry, activates it and removes the scan-only
        /// entry.
        /// </summary>
        private void DoAdjustConnectionSettingsForDemoPrinter()
        {
            var demoSettings = _clientConnectionSettings
                .Where(s => IsLocalConnection(s) && LantavoClientConnectionSetting.IsDemoDisplayName(s.DisplayName))
                .ToArray();

            if (demoSettings.Any())
            {
                foreach (var demoSetting in demoSettings)
                {
                    if (DoRemoveConnectionSetting(demoSetting))
                    {
                        LantavoTracer.TraceInfo("Demo printer connection setting removed: '{0}'.", demoSetting);
                    }
                    else
                    {
                        LantavoTracer.TraceError("Demo printer connection setting couldn't be removed: '{0}'.", demoSetting);
                    }
                }
                // One extra ClientSettingChanged after the removals, each of which already raised
                // its own.
                OnClientSettingChanged();
            }

            if (!ClientType.HasFlag(LantavoClientTypes.ScanStation)) return;

            var demoPrinterDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DemoPrinter");
            if (!Directory.Exists(demoPrinterDirectory))
            {
                LantavoTracer.TraceInfo("No demo printer directory '{0}' exists.", demoPrinterDirectory);
                return;
            }

            LantavoTracer.TraceInfo("The demo printer directory '{0}' exists.", demoPrinterDirectory);

            var printers = new List<LantavoInstalledPrinter>();
            // Only SerializationException is caught per file; other exceptions while reading leave
            // this method and its callers.
            foreach (var file in LantavoNewTools.EnumerateFiles(demoPrinterDirectory, "XML").ToArray())
            {
                try
                {
                    var printer = LantavoXmlManager.DeserializeFrom<LantavoInstalledPrinter>(file);
                    if (printer != null)
                    {
                        printers.Add(printer);
                        LantavoTracer.TraceInfo("Installed printer '{1}' found within file '{0}'.", file, printer.DisplayName);
                    }
                    else
                    {
                        LantavoTracer.TraceError("Null printer found within file '{0}'.", file);
                    }
                }
                catch (SerializationException ex)
                {
                    LantavoTracer.TraceException(ex, "Thrown while reading file '{0}'.", file);
                }
            }

            // Exactly one printer is required: an empty folder or two valid files both end here
            // with an error trace, and the demo entry stays removed.
            if (printers.Count != 1)
            {
                LantavoTracer.TraceError("{0} instead of {1} printers found within demo printer directory.", printers.Count, 1);
                return;
            }

            var hostPrinter = printers.HostPrinter();
            if (hostPrinter == null)
            {
                LantavoTracer.TraceError("No HostPrinter found within demo printer directory.");
                return;
            }

            var printerDescription = hostPrinter.PrinterDescription;
            // A missing printer description passes null to GetDemoDisplayName.
            var demoDisplayName = LantavoClientConnectionSetting.GetDemoDisplayName(printerDescription == null ? null : printerDescription.DisplayName);
            // Creates or reuses the local offline entry and activates it, raising the
            // active-change events.
            var demoConnectionSetting = PrepareLocalOfflineConnection(demoDisplayName, true);
            LantavoTracer.TraceInfo("Demo printer connection setting activated for printer '{1}': '{0}'.", demoConnectionSetting, hostPrinter.DisplayName);
            // Removing the scan-only entry leaves the demo entry active, since it is not the one
            // being removed.
            SetWorkingScanOnly(false);
        }

        /// <summary>
        /// Three outcomes: right after create on an undeployed scan station, the scan-only entry is
        /// created and activated; when null may not be active, or right after create of a
        /// network-deployed client, a default connection is built from the local template and
        /// config values; otherwise nothing is added.
        /// </summary>
        private void DoUpdateDefaultConnectionSettingFromDefaultData(AppSettingsReader reader, bool calledAfterCreate)
        {
            if (calledAfterCreate && _deploymentHost == null && ClientType.HasFlag(LantavoClientTypes.ScanStation))
            {
                LantavoTracer.TraceInfo("The client works scan-only.");
                SetWorkingScanOnly(true);
                return;
            }

            if (!ActiveConnectionSettingNullAllowed || (calledAfterCreate && _deploymentHost != null))
            {
                var setting = new LantavoClientConnectionSetting(_localClientConnectionSetting);
                // Each config key falls back to the template's value, so an empty config leaves
                // the Localhost template as it is apart from the host adjustment below.
                setting.DisplayName = reader.ReadNonEnumValue("ConnectionSettingName", setting.DisplayName);
                setting.ClientConnectionType = reader.ReadEnumValue("ClientConnectionType", setting.ClientConnectionType);
                setting.ServerPort = reader.ReadNonEnumValue("ServerPort", setting.ServerPort);
                setting.ServerMacAddress = reader.ReadNonEnumValue("ServerMacAddress", setting.ServerMacAddress);
                setting.UseSecuredConnection = reader.ReadNonEnumValue("UseSecuredConnection", setting.UseSecuredConnection);
                setting.LocalFileTransmissionMode = reader.ReadEnumValue("LocalFileTransmissionMode", setting.LocalFileTransmissionMode);

                // On the create path a found host also becomes the display name.
                DoAdjustServerHost(reader, setting, calledAfterCreate);

                if (calledAfterCreate)
                {
                    // Recorded so that DoAdjustConnectionSettingsAndInstance activates this entry
                    // unless the config names another one; on the load path the stored name is
                    // kept.
                    _activeConnectionSettingDisplayName = setting.DisplayName;
                }

                try
                {
                    DoEnsureValidConnectionSettingDisplayName(setting.DisplayName, false);
                }
                catch (ArgumentException)
                {
                    // A blank configured name falls back to Localhost instead of throwing.
                    setting.DisplayName = "Localhost";
                }

                // Adds the entry, or updates an existing one of the same name, and starts its
                // watcher when it is added.
                UpdateConnectionSetting(setting);
            }
        }

        /// <summary>
        /// Returns the host of the ClickOnce update location when the application is network
        /// deployed, otherwise null; an InvalidDeploymentException is traced rather than thrown.
        /// </summary>
        private static string DetermineClickOnceDeploymentHost()
        {
            string host = null;
            try
            {
                if (ApplicationDeployment.IsNetworkDeployed)
                {
                    var deployment = ApplicationDeployment.CurrentDeployment;
                    var updateLocation = deployment == null ? null : deployment.UpdateLocation;
                    host = updateLocation == null ? null : updateLocation.Host;
                }
            }
            catch (InvalidDeploymentException)
            {
                LantavoTracer.TraceWarning("The application is not deployed, hence we cannot read any deployment related attributes.");
            }
            return host;
        }

        private void DoAdjustServerHost(AppSettingsReader reader, LantavoClientConnectionSetting clientConnectionSetting, bool setDisplayName)
        {
            // Host priority: a non-empty ServerHost config value, then the local DNS host name
            // when overriding, then the deployment host; when none applies the entry is left as
            // is.
            var host = reader.ReadNonEnumValue<string>("ServerHost", null);

            if (!String.IsNullOrEmpty(host))
            {
                // A configured host is still written to the entry below; it only keeps the other
                // two sources from being used.
                LantavoTracer.TraceInfo("The automatic connection fixup was stopped because the config file specified a fixed host {0}.", host);
            }
            else if (_overrideServerHost)
            {
                host = Dns.GetHostEntry("LocalHost").HostName;
                LantavoTracer.TraceInfo("The host shall be overwritten using {0}.", host);
            }
            else if (_deploymentHost != null)
            {
                host = _deploymentHost;
                LantavoTracer.TraceInfo("The application is deployed from update location host {0}.", host);
            }

            // Nothing changes when the chosen host equals the current one; for example a deployed
            // client whose entry already points at the update host only logs.
            if (!String.IsNullOrEmpty(host) && clientConnectionSetting.ServerHost != host)
            {
                clientConnectionSetting.ServerHost = host;
                if (setDisplayName)
                {
                    // Only the create path renames the entry to the host; loaded entries keep
                    // their names.
                    clientConnectionSetting.DisplayName = host;
                    LantavoTracer.TraceInfo("The automatic connection fixup set {0} as host and display name.", host);
                }
                else
                {
                    LantavoTracer.TraceInfo("The automatic connection fixup set {0} as host for display name '{1}'.", host, clientConnectionSetting.DisplayName);
                }
            }
            else
            {
                LantavoTracer.TraceInfo("The automatic connection fixup could not identify a better server host; the old server host {0} is still valid with display name '{1}'.",
                                    clientConnectionSetting.ServerHost, clientConnectionSetting.DisplayName);
            }
        }

        #endregion

        #region Start of Static Methods

        /// <summary>
        /// Determines the data directory, temp directory and setting file paths and whether the setting shall be loaded from file.
        /// </summary>
        /// <returns>Whether to load the setting file, and the path of the setting file.</returns>
        [LantavoTraceEntryExit]
        public static Tuple<bool, string> DetermineBasicData(AppSettingsReader reader, LantavoClientSettingStaticData staticData)
        {
            if (reader == null) throw new ArgumentNullException("reader");
            if (staticData == null) throw new ArgumentNullException("staticData");

            // Config defaults: load the file, take the data directory name from the static data,
            // use the subfolder temp, and read the file name under the static data's key or
            // SettingFileName.
            var loadSetting = reader.ReadNonEnumValue("LoadSetting", true);
            var dataDirectoryName = reader.ReadNonEnumValue("DataDirectoryPath", staticData.DirectoryName);
            var tempDirectoryName = reader.ReadNonEnumValue("TempDirectoryPath", "temp");
            var settingFileName = reader.ReadNonEnumValue(staticData.FileNameKey ?? "SettingFileName", staticData.FileName);

            string dataDirectoryPath = null;
            string tempDirectoryPath = null;
            string settingFilePath = null;
            var dataDirectoryCreated = false;

            try
            {
                // The directory name is rooted against the static data's special folder, which is
                // created if needed; any SystemException here leaves all three paths null.
                dataDirectoryPath = LantavoNewTools.GetRootedPath(dataDirectoryName, null, staticData.Folder, Environment.SpecialFolderOption.Create);
                Directory.CreateDirectory(dataDirectoryPath);
                dataDirectoryCreated = true;
            }
            catch (SystemException ex)
            {
                LantavoTracer.TraceException(ex);
                dataDirectoryPath = null;
            }

            if (dataDirectoryCreated)
            {
                try
                {
                    // Temp and setting file paths lie inside the data directory and are only
                    // computed once it exists; each failure nulls just its own path.
                    tempDirectoryPath = Path.Combine(dataDirectoryPath, tempDirectoryName);
                    Directory.CreateDirectory(tempDirectoryPath);
                }
                catch (SystemException ex)
                {
                    LantavoTracer.TraceException(ex);
                    tempDirectoryPath = null;
                }

                try
                {
                    settingFilePath = Path.Combine(dataDirectoryPath, settingFileName);
                    // A directory at the setting file's path throws ArgumentException, which is a
                    // SystemException, so the catch below turns it into a null path.
                    if (Directory.Exists(settingFilePath))
                    {
                        throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("The path of the setting file refers to a directory: {0}", settingFilePath));
                    }
                }
                catch (SystemException ex)
                {
                    LantavoTracer.TraceException(ex);
                    settingFilePath = null;
                }
            }

            // Only the first call in the process sets the static properties; later calls, for
            // example for another derived setting type, keep them and trace each difference.
            if (!_staticPropertiesInitialized)
            {
                _staticPropertiesInitialized = true;
                DataDirectoryPath = dataDirectoryPath;
                TempDirectoryPath = tempDirectoryPath;
                SettingFilePath = settingFilePath;
                SettingLoadFile = loadSetting;

                LantavoTracer.TraceInfo(new[]
                {
                    LantavoTracer.Format("{0} - static properties:", "LantavoClientSetting"),
                    LantavoTracer.Format("   {0,-20} = '{1}'", "DataDirectoryPath", DataDirectoryPath),
                    LantavoTracer.Format("   {0,-20} = '{1}'", "TempDirectoryPath", TempDirectoryPath),
                    LantavoTracer.Format("   {0,-20} = '{1}'", "SettingFilePath", SettingFilePath),
                    LantavoTracer.Format("   {0,-20} = '{1}'", "SettingLoadFile", SettingLoadFile)
                });
            }
            else
            {
                if (DataDirectoryPath != dataDirectoryPath)
                {
                    LantavoTracer.TraceInfo("{0} is not set to '{2}' because it is '{1}' already.", "DataDirectoryPath", DataDirectoryPath, dataDirectoryPath);
                }
                if (TempDirectoryPath != tempDirectoryPath)
                {
                    LantavoTracer.TraceInfo("{0} is not set to '{2}' because it is '{1}' already.", "TempDirectoryPath", TempDirectoryPath, tempDirectoryPath);
                }
                if (SettingFilePath != settingFilePath)
                {
                    LantavoTracer.TraceInfo("{0} is not set to '{2}' because it is '{1}' already.", "SettingFilePath", SettingFilePath, settingFilePath);
                }
                if (SettingLoadFile != loadSetting)
                {
                    LantavoTracer.TraceInfo("{0} is not set to '{2}' because it is '{1}' already.", "SettingLoadFile", SettingLoadFile, loadSetting);
                }
            }

            // Returns this call's values, which may differ from the static properties fixed by an
            // earlier call.
            return new Tuple<bool, string>(loadSetting, settingFilePath);
        }

        /// <summary>
        /// Creates the default connection setting for a connection to the local host.
        /// </summary>
        protected static LantavoClientConnectionSetting CreateLocalClientConnectionSetting()
        {
            // Each call resolves the local DNS host name, so the template carries the machine's
            // name: a local, unsecured connection on port 9888 with direct file transmission.
            return new LantavoClientConnectionSetting
            {
                DisplayName = "Localhost",
                ClientConnectionType = LantavoClientConnectionType.Local,
                ServerHost = Dns.GetHostEntry("LocalHost").HostName,
                ServerPort = 9888u,
                ServerMacAddress = null,
                UseSecuredConnection = false,
                LocalFileTransmissionMode = LantavoLocalFileTransmissionMode.Direct
            };
        }

        /// <summary>
        /// Determines the settings file path (absolute and fully qualified).
        /// </summary>
        public static string GetSettingFilePathSibling(string suffix)
        {
            // Null until DetermineBasicData found a usable setting file path.
            if (SettingFilePath == null) return null;

            // The extension is dropped and the suffix appended: for Client.xml in some folder,
            // suffix .bak gives Client.bak in that folder, while suffix .xml gives the setting
            // file itself and throws.
            var path1 = Path.Combine(Path.GetDirectoryName(SettingFilePath), Path.GetFileNameWithoutExtension(SettingFilePath) + suffix);

            if (path1 == SettingFilePath) throw new ArgumentException("The suffix doesn't result in a setting file sibling, but in the setting file itself.", "suffix");

            return path1;
        }

        /// <summary>
        /// Saves the setting to file.
        /// </summary>
        public static Boolean SaveToFile<TSetting>(TSetting setting, String settingFilePath)
                where TSetting : LantavoClientSetting
        {
            if (setting == null) throw new ArgumentNullException("setting");


            // A null or empty path only traces an error and returns false.
            if (!String.IsNullOrEmpty(settingFilePath))
            {
                try
                {
                    // The concrete connection setting type is passed along because the stored list
                    // is declared by its interface type.
                    LantavoXmlManager.SerializeInto(settingFilePath, setting, typeof(LantavoClientConnectionSetting));
                    return true;
                }
                catch (SerializationException ex)
                {
                    // Only SerializationException becomes a false result; other exceptions
                    // propagate.
                    LantavoTracer.TraceExceptionMessageAndType(ex);
                }
            }
            else
            {
                LantavoTracer.TraceError("The filepath to save the setting to is invalid: '{0}'.", settingFilePath ?? "<null>");
            }
            return false;
        }

        /// <summary>
        /// Returns null for a missing file or one that fails to deserialize. A loaded instance runs
        /// the fixed sequence: static data first, since watchers and adjustments need the version
        /// and the local template, then watchers for the stored entries, then list repair and
        /// active selection, then the LantavoPsSetting options from config.
        /// </summary>
        public static TSetting LoadFromFile<TSetting>(LantavoClientSettingStaticData staticData, String settingFilePath) where TSetting : LantavoClientSetting
        {
            if (staticData == null) throw new ArgumentNullException("staticData");

            if (!String.IsNullOrEmpty(settingFilePath) && File.Exists(settingFilePath))
            {
                TSetting setting = null;
                try
                {
                    setting = LantavoXmlManager.DeserializeFrom<TSetting>(settingFilePath, typeof(LantavoClientConnectionSetting));
                }
                catch (SerializationException ex)
                {
                    LantavoTracer.TraceExceptionMessageAndType(ex);
                }

                if (setting != null)
                {
                    setting.DoApplyStaticData(staticData);
                    var reader = new AppSettingsReader();
                    setting.UpdateFromDefaultDataAfterLoad(reader);
                    setting.DoAdjustConnectionSettingsAndInstance(reader);
                    // The LantavoPsSetting options are read only on this load path, not in
                    // CreateFromDefault.
                    InitializePsSetting(reader);
                }

                return setting;
            }
            else
            {
                LantavoTracer.TraceWarning("The filepath to load the setting from is invalid or file doesn't exist: '{0}'.", settingFilePath ?? "<null>");
                return default(TSetting);
            }
        }

        /// <summary>
        /// Each option is read in its own try block, so a bad config value leaves only that option
        /// unchanged; the current values serve as defaults.
        /// </summary>
        private static void InitializePsSetting(AppSettingsReader reader)
        {
            try
            {
                LantavoPsSetting.SuppressDelayBind = reader.ReadNonEnumValue("PostscriptSuppressDelayBind", LantavoPsSetting.SuppressDelayBind);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
            try
            {
                LantavoPsSetting.MinimumLineWidthMode = reader.ReadNonEnumValue("PostscriptMinimumLineWidthMode", LantavoPsSetting.MinimumLineWidthMode);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
            try
            {
                LantavoPsSetting.AlignToPixels = reader.ReadNonEnumValue("PostscriptAlignToPixels", LantavoPsSetting.AlignToPixels);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
            try
            {
                LantavoPsSetting.GraphicsAlphaBits = reader.ReadEnumValue("PostscriptGraphicsAlphaBits", LantavoPsSetting.GraphicsAlphaBits);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
            try
            {
                LantavoPsSetting.TextAlphaBits = reader.ReadEnumValue("PostscriptTextAlphaBits", LantavoPsSetting.TextAlphaBits);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Builds a fresh instance through the constructor, gives it a new ClientId and the static
        /// data's type, then runs the create-time sequence: static data, default connection or
        /// scan-only entry, then list repair and active selection.
        /// </summary>
        public static TSetting CreateFromDefault<TSetting>(LantavoClientSettingStaticData staticData) where TSetting : LantavoClientSetting, new()
        {
            if (staticData == null) throw new ArgumentNullException("staticData");

            var setting = new TSetting();
            // Setting id and type before DoApplyStaticData keeps it from tracing the empty-id and
            // type-change warnings.
            setting.ClientId = Guid.NewGuid();
            setting.ClientType = staticData.ClientType;
            setting.DoApplyStaticData(staticData);
            var reader = new AppSettingsReader();
            setting.UpdateFromDefaultDataAfterCreate(reader);
            setting.DoAdjustConnectionSettingsAndInstance(reader);
            return setting;
        }

        #endregion End of Static Mehtods
    }
}
