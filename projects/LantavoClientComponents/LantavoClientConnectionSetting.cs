using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using De.DorraRo;
using De.DorraRo.Model;


namespace De.Lantavo.Client.Common
{
  /// <summary>
  /// Describes the settings used to establish a connection with the LANTAVO.
  /// </summary>
  /// <remarks>
  /// This class will be serialized and stored on client-side. Do NOT change the property names!
  /// </remarks>
  [DataContract]
  public sealed class LantavoClientConnectionSetting : ILantavoClientConnectionSettingReadOnly, INotifyPropertyChanged, ILantavoUpdateFrom<ILantavoClientConnectionSettingReadOnly>, ILantavoUpdateFrom<LantavoClientConnectionSetting>
  {
    #region Constants

    /// <summary>
    /// The connection display name.
    /// </summary>
    public const string DefaultDisplayName = "Localhost";

    /// <summary>
    /// The connection display name for Standalone mode with ImagePro-Tag.
    /// </summary>
    public const string DefaultImageProDisplayName = "<Standalone: ImagePro>";

    /// <summary>
    /// The connection display name for Standalone mode with DoScan-Tag.
    /// </summary>
    public const string DefaultScanOnlyDisplayName = "<Standalone: scan-only>";

    /// <summary>
    /// The Demo-Header for the Displayname for Localhost Connectionsettings
    /// </summary>
    public const string DemoDisplayNamePrefix = "<Demo>";

    /// <summary>
    /// Indicates that there is no server port.
    /// </summary>
    public const uint NoServerPort = 0;

    /// <summary>
    /// CONSTANT: Needed by databinding.
    /// </summary>
    public const string DisplayNamePropertyName = "DisplayName";

    /// <summary>
    /// CONSTANT: Needed by databinding.
    /// </summary>
    public const string ClientConnectionTypePropertyName = "ClientConnectionType";

    /// <summary>
    /// CONSTANT: Needed by databinding.
    /// </summary>
    public const string ServerHostPropertyName = "ServerHost";

    /// <summary>
    /// CONSTANT: Needed by databinding.
    /// </summary>
    public const string ServerPortPropertyName = "ServerPort";

    /// <summary>
    /// CONSTANT: Needed by databinding.
    /// </summary>
    public const string ServerMacAddressPropertyName = "ServerMacAddress";

    /// <summary>
    /// CONSTANT: Needed by databinding.
    /// </summary>
    public const string UseSecuredConnectionPropertyName = "UseSecuredConnection";

    /// <summary>
    /// CONSTANT: Needed by databinding.
    /// </summary>
    public const string LocalFileTransmissionModePropertyName = "LocalFileTransmissionMode";

    /// <summary>
    /// CONSTANT: Needed by databinding.
    /// </summary>
    public const string WorkingOfflinePropertyName = "WorkingOffline";

    /// <summary>
    /// CONSTANT: Needed by databinding.
    /// </summary>
    public const string IsColorPropertyName = "IsColor";

    /// <summary>
    /// CONSTANT: Needed by databinding.
    /// </summary>
    public const string SoftwareVersionPropertyName = "SoftwareVersion";

    /// <summary>
    /// CONSTANT: Needed by databinding.
    /// </summary>
    public const string ServerIsOnlinePropertyName = "ServerIsOnline";

    /// <summary>
    /// CONSTANT: Needed by databinding.
    /// </summary>
    public const string ServerIsConnectablePropertyName = "ServerIsConnectable";

    #endregion

    #region Fields

    private string _displayName;
    private LantavoClientConnectionType _clientConnectionType;

    private string _serverHost;
    private uint _serverPort;
    private byte[] _serverMacAddress;

    private bool _useSecuredConnection;
    private LantavoLocalFileTransmissionMode _localFileTransmissionMode;
    /// <summary>
    /// Instances built in code start with an empty SoftwareVersion. DataContract deserialization
    /// runs no constructor or field initializer, so a stored setting without SoftwareVersion loads
    /// with null here.
    /// </summary>
    private string _softwareVersion = string.Empty;
    private bool _workingOffline;
    private bool _isColor;
    private bool _serverIsOnline;
    /// <summary>
    /// Starts true so a new setting counts as connectable until told otherwise. A deserialized
    /// instance skips this initializer and reads false. The value is not a data member and
    /// UpdateFrom does not copy it.
    /// </summary>
    private bool _serverIsConnectable = true;

    #endregion

    #region Constructor(s)

    /// <summary>
    /// Initializes a new empty instance of the <see cref="LantavoClientConnectionSetting"/> class.
    /// </summary>
    public LantavoClientConnectionSetting()
    {
      // Every member goes through its setter, so the change checks apply; no handler can be
      // attached yet, so no PropertyChanged reaches anyone.
      DisplayName = string.Empty;
      // ClientConnectionType and LocalFileTransmissionMode start as Invalid. The address factory
      // traces an error and returns null for an Invalid type. The download manager reads an
      // Invalid mode as Disk.
      ClientConnectionType = LantavoClientConnectionType.Invalid;
      ServerHost = null;
      ServerPort = NoServerPort;
      ServerMacAddress = null;
      UseSecuredConnection = false;
      LocalFileTransmissionMode = LantavoLocalFileTransmissionMode.Invalid;
      // TemplateSettings is created once here and only cleared and refilled afterwards, never
      // replaced; its setter is private.
      TemplateSettings = new ObservableCollection<LantavoClientTemplateSetting>();
      WorkingOffline = false;
      SoftwareVersion = string.Empty;
      IsColor = false;
    }

    /// <summary>
    /// Initializes a new empty instance of the <see cref="LantavoClientConnectionSetting"/> class.
    /// </summary>
    public LantavoClientConnectionSetting(LantavoClientConnectionSetting other)
      : this()
    {
      // Both copy constructors start from the defaults above and then copy every value, template
      // settings included. A null argument throws ArgumentNullException.
      UpdateFrom(other);
    }

    /// <summary>
    /// Initializes a new empty instance of the <see cref="LantavoClientConnectionSetting"/> class.
    /// </summary>
    public LantavoClientConnectionSetting(ILantavoClientConnectionSettingReadOnly other)
      : this()
    {
      UpdateFrom(other);
    }

    #endregion

    #region Properties

    #region From ILantavoClientConnectionSettingReadOnly

    /// <summary>
    /// Gets or sets the display name.
    /// </summary>
    /// <value>The display name.</value>
    [DataMember]
    public string DisplayName
    {
      [DebuggerStepThrough]
      get { return _displayName; }
      [DebuggerStepThrough]
      set
      {
        // Each setter raises PropertyChanged only when the value really changes; strings compare
        // by value.
        if (_displayName != value)
        {
          _displayName = value;
          OnPropertyChanged(DisplayNamePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets the type of the client-connection.
    /// </summary>
    /// <value>The type of the client-connection.</value>
    [DataMember]
    public LantavoClientConnectionType ClientConnectionType
    {
      [DebuggerStepThrough]
      get { return _clientConnectionType; }
      [DebuggerStepThrough]
      set
      {
        if (_clientConnectionType != value)
        {
          _clientConnectionType = value;
          OnPropertyChanged(ClientConnectionTypePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets the server host.
    /// </summary>
    /// <value>The server host.</value>
    [DataMember]
    public string ServerHost
    {
      [DebuggerStepThrough]
      [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Needed for data-binding.")]
      get { return _serverHost; }

      [DebuggerStepThrough]
      [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Needed for data-binding.")]
      set
      {
        if (_serverHost != value)
        {
          _serverHost = value;
          OnPropertyChanged(ServerHostPropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets the server port.
    /// </summary>
    /// <value>The server port or <see cref="NoServerPort"/> if the server should not be automatically reached or is not available.</value>
    [DataMember]
    public uint ServerPort
    {
      [DebuggerStepThrough]
      [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Needed for data-binding.")]
      get { return _serverPort; }

      [DebuggerStepThrough]
      [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Needed for data-binding.")]
      set
      {
        if (_serverPort != value)
        {
          _serverPort = value;
          OnPropertyChanged(ServerPortPropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets the server MAC address.
    /// </summary>
    /// <value>The server MAC address.</value>
    [DataMember]
    public byte[] ServerMacAddress
    {
      [DebuggerStepThrough]
      get { return _serverMacAddress; }

      [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Needed for data-binding."), DebuggerStepThrough]
      set
      {
        // Change is decided by ArraysEqual, not by reference. A null value is stored as null
        // without calling ArrayCopy.
        if (!_serverMacAddress.ArraysEqual(value))
        {
          _serverMacAddress = value != null ? value.ArrayCopy() : null;
          OnPropertyChanged(ServerMacAddressPropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance uses a (e.g. SSL) secured connection.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance uses a secured connection; otherwise, <c>false</c>.
    /// </value>
    [DataMember]
    public bool UseSecuredConnection
    {
      [DebuggerStepThrough]
      get { return _useSecuredConnection; }

      [DebuggerStepThrough]
      set
      {
        if (_useSecuredConnection != value)
        {
          _useSecuredConnection = value;
          OnPropertyChanged(UseSecuredConnectionPropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets the value that defines how image files are transmitted within service and client.
    /// </summary>
    [DataMember]
    public LantavoLocalFileTransmissionMode LocalFileTransmissionMode
    {
      [DebuggerStepThrough]
      get { return _localFileTransmissionMode; }
      [DebuggerStepThrough]
      set
      {
        if (_localFileTransmissionMode != value)
        {
          _localFileTransmissionMode = value;
          OnPropertyChanged(LocalFileTransmissionModePropertyName);
        }
      }
    }

    /// <summary>
    /// Contains all optional template-settings for this connection. 
    /// </summary>
    [DataMember(IsRequired = true)]
    public ObservableCollection<LantavoClientTemplateSetting> TemplateSettings { get; private set; }

    #endregion

    /// <summary>
    /// Tell the connection to work in offline mode. This method only makes sense for .NET clients, because the given connection does not make any sense for java clients.
    /// </summary>
    [IgnoreDataMember]
    public bool WorkingOffline
    {
      // Not serialized, so a stored setting always loads with WorkingOffline false. UpdateFrom
      // still copies it, and ToString shows it.
      [DebuggerStepThrough]
      get { return _workingOffline; }

      [DebuggerStepThrough]
      [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Needed for data-binding.")]
      set
      {
        if (_workingOffline != value)
        {
          _workingOffline = value;
          OnPropertyChanged(WorkingOfflinePropertyName);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this connection is color.
    /// </summary>
    [DataMember(IsRequired = false)]
    public bool IsColor
    {
      // IsRequired = false lets settings stored without IsColor still load; the value then stays
      // false.
      [DebuggerStepThrough]
      get { return _isColor; }
      [DebuggerStepThrough]
      set
      {
        if (_isColor == value)
        {
          return;
        }
        _isColor = value;
        OnPropertyChanged(IsColorPropertyName);
      }
    }

    /// <summary>
    /// Gets or sets the software version of the server.
    /// </summary>
    [DataMember(IsRequired = false)]
    public string SoftwareVersion
    {
      // IsRequired = false lets settings stored without SoftwareVersion still load, with null
      // rather than the empty string.
      [DebuggerStepThrough]
      get { return _softwareVersion; }
      [DebuggerStepThrough]
      set
      {
        if (_softwareVersion == value)
        {
          return;
        }
        _softwareVersion = value;
        OnPropertyChanged(SoftwareVersionPropertyName);
      }
    }

    /// <summary>
    /// Gets a value indicating whether this a server is online or not. In fact this property indicated if we were able to connect with the service (
    /// our help to calculate if a server is reachable and sortable.
    /// </summary>
    public bool ServerIsOnline
    {
      // ServerIsOnline and ServerIsConnectable carry no DataMember, so they are never stored.
      // UpdateFrom and ValueEquals ignore them, which keeps them runtime state only.
      [DebuggerStepThrough]
      get { return _serverIsOnline; }
      [DebuggerStepThrough]
      set
      {
        if (_serverIsOnline == value)
        {
          return;
        }
        _serverIsOnline = value;
        OnPropertyChanged(ServerIsOnlinePropertyName);
      }
    }

    /// <summary>
    /// Gets a value indicating whether this a server is reachable or not. This property is used in scenarios (e.g. service connect and settings component) where we don't
    /// want the user to connect to a server host indicated by this setting.
    /// </summary>
    public bool ServerIsConnectable
    {
      [DebuggerStepThrough]
      get { return _serverIsConnectable; }
      [DebuggerStepThrough]
      set
      {
        if (_serverIsConnectable == value)
        {
          return;
        }
        _serverIsConnectable = value;
        OnPropertyChanged(ServerIsConnectablePropertyName);
      }
    }

    #endregion

    #region Methods

    #region From ILantavoUpdateFrom<LantavoClientConnectionSetting>

    /// <summary>
    /// Updates the data from another instance.
    /// </summary>
    /// <param name="other"></param>
    [DebuggerStepThrough]
    public void UpdateFrom(LantavoClientConnectionSetting other)
    {
      if (other == null)
      {
        throw new ArgumentNullException("other");
      }

      // Both overloads share one copy path through the read-only interface.
      UpdateFrom((ILantavoClientConnectionSettingReadOnly)other);
    }

    #endregion

    #region From ILantavoUpdateFrom<ILantavoClientConnectionSettingReadOnly>
    /// <summary>
    /// Updates the data from another instance.
    /// </summary>
    /// <param name="other"></param>
    public void UpdateFrom(ILantavoClientConnectionSettingReadOnly other)
    {
      if (other == null)
      {
        throw new ArgumentNullException("other");
      }

      // Each value goes through its setter, so listeners get one PropertyChanged per value that
      // differs.
      DisplayName = other.DisplayName;
      ClientConnectionType = other.ClientConnectionType;
      ServerHost = other.ServerHost;
      ServerPort = other.ServerPort;
      ServerMacAddress = other.ServerMacAddress;
      UseSecuredConnection = other.UseSecuredConnection;
      LocalFileTransmissionMode = other.LocalFileTransmissionMode;
      WorkingOffline = other.WorkingOffline;
      SoftwareVersion = other.SoftwareVersion;
      IsColor = other.IsColor;

      // Template settings are copied last, into the existing collection.
      UpdateTemplateSettingFrom(other);
    }

    #endregion

    public void UpdateTemplateSettingFrom(ILantavoClientConnectionSettingReadOnly other)
    {
      if (other == null)
      {
        throw new ArgumentNullException("other");
      }

      // Never ever replace the entire collection because the id is needed from reading the defaults at PreferencesComponent.
      TemplateSettings.Clear();
      // A null source collection leaves this collection empty.
      if (other.TemplateSettings != null)
      {
        foreach (LantavoClientTemplateSetting setting in other.TemplateSettings)
        {
          // Each entry is copied with the copy constructor, so editing one connection's defaults
          // does not change the other's.
          TemplateSettings.Add(new LantavoClientTemplateSetting(setting));
        }
      }
    }

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String"/> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      // Example: "Localhost (NetTcp:server1:8732 Offline)". " Offline" is appended only when
      // WorkingOffline is true.
      return "{0} ({1}:{2}:{3}{4})".InvariantFormat(DisplayName, ClientConnectionType, ServerHost, ServerPort, WorkingOffline ? " Offline" : "");
    }

    /// <summary>
    /// Determines whether <paramref name="setting1"/> value equals <paramref name="setting2"/> value.
    /// </summary>
    /// <param name="setting1">The first setting.</param>
    /// <param name="setting2">The second setting.</param>
    /// <returns>True if both setting values equals each other, otherwise false.</returns>
    public static bool ValueEquals(ILantavoClientConnectionSettingReadOnly setting1, ILantavoClientConnectionSettingReadOnly setting2)
    {
      // Full comparison: all compared members, including DisplayName, must match.
      return ValueEquals(setting1, setting2, false);
    }

    /// <summary>
    /// Determines whether <paramref name="setting1"/> value equals using all relevant properties <paramref name="setting2"/> value.
    /// </summary>
    /// <param name="setting1">The first setting.</param>
    /// <param name="setting2">The second setting.</param>
    /// <returns>True if values of all relevant value properties of both setting equal each other, otherwise false.</returns>
    public static bool RelevantValueEquals(ILantavoClientConnectionSettingReadOnly setting1, ILantavoClientConnectionSettingReadOnly setting2)
    {
      // Runs the same comparison as ValueEquals.
      return ValueEquals(setting1, setting2, false);
    }

    /// <summary>
    /// Determines whether <paramref name="setting1"/> value equals <paramref name="setting2"/> value using only properties used for connecting to a server.
    /// </summary>
    /// <param name="setting1">The first setting.</param>
    /// <param name="setting2">The second setting.</param>
    /// <returns>True if values of all connection relevant value properties of both setting equal each other, otherwise false.</returns>
    public static bool ConnectionValueEquals(ILantavoClientConnectionSettingReadOnly setting1, ILantavoClientConnectionSettingReadOnly setting2)
    {
      // Ignores DisplayName, UseSecuredConnection and LocalFileTransmissionMode. Host, port, MAC
      // address, type, WorkingOffline, SoftwareVersion, IsColor and template settings must still match.
      return ValueEquals(setting1, setting2, true);
    }

    /// <summary>
    /// Returns the displayName for a demo connection
    /// </summary>
    /// <returns>The DemoDisplayName-Header + BaseDisplayName</returns>
    public static string GetDemoDisplayName(string baseDisplayName)
    {
      // Example: "Localhost" gives "<Demo> Localhost"; a null base name gives "<Demo> ".
      return DemoDisplayNamePrefix + " " + baseDisplayName;
    }

    /// <summary>
    /// Returns true if the displayName is the displayName of an demo setting
    /// </summary>
    /// <returns>Returns true if the displayName is the displayName of an demo setting</returns>
    [SuppressMessage("Microsoft.Globalization", "CA1309:UseOrdinalStringComparison",
        Justification = "Reviewed: The string is not used in the user interface.")]
    public static bool IsDemoDisplayName(string displayName)
    {
      // Prefix test ignores case, so "<DEMO> x" also counts. Null returns false.
      return displayName != null && displayName.StartsWith(DemoDisplayNamePrefix, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Determines whether <paramref name="setting1"/> value equals <paramref name="setting2"/> value <paramref name="connectionOnly"/>.
    /// </summary>
    /// <param name="setting1">The setting1.</param>
    /// <param name="setting2">The setting2.</param>
    /// <param name="connectionOnly">if set to <c>true</c> then only properties relevant for connection are relevant for equality.</param>
    /// <returns>True if both setting values equals each other, otherwise false.</returns>
    private static bool ValueEquals(ILantavoClientConnectionSettingReadOnly setting1, ILantavoClientConnectionSettingReadOnly setting2, bool connectionOnly)
    {
      // REF - Compare the references.
      if (setting1 == setting2)
      {
        // Same reference, including both null, is equal.
        return true;
      }
      if (setting1 == null || setting2 == null)
      {
        return false;
      }

      var result = true;

      // ServerIsOnline and ServerIsConnectable are never compared; WorkingOffline only for the
      // connection, whose channel then leads to the offline server.
      result = result && (setting1.WorkingOffline == setting2.WorkingOffline || !connectionOnly);
      result = result && (setting1.DisplayName == setting2.DisplayName || connectionOnly);
      result = result && setting1.ClientConnectionType == setting2.ClientConnectionType;
      result = result && setting1.ServerHost == setting2.ServerHost;
      result = result && setting1.ServerPort == setting2.ServerPort;
      result = result && setting1.ServerMacAddress.ArraysEqual(setting2.ServerMacAddress);
      result = result && (setting1.UseSecuredConnection == setting2.UseSecuredConnection || connectionOnly);
      result = result && (setting1.LocalFileTransmissionMode == setting2.LocalFileTransmissionMode || connectionOnly);
      result = result && setting1.SoftwareVersion == setting2.SoftwareVersion;
      result = result && setting1.IsColor == setting2.IsColor;

      if (result)
      {
        // Template settings must match in count and pairwise in order, so an equal but reordered
        // list is unequal. One null and one non-null collection are unequal.
        if (setting1.TemplateSettings != null && setting2.TemplateSettings != null)
        {
          if (setting1.TemplateSettings.Count == setting2.TemplateSettings.Count)
          {
            for (int i = 0; i < setting1.TemplateSettings.Count; i++)
            {
              if (!setting1.TemplateSettings[i].ValueEquals(setting2.TemplateSettings[i]))
              {
                result = false;
                break;
              }
            }
          }
          else
          {
            result = false;
          }
        }
        else if (setting1.TemplateSettings != null || setting2.TemplateSettings != null)
        {
          result = false;
        }
      }

      return result;
    }

    #endregion

    #region Events

    /// <summary>
    /// Raised when a property on this object has a new value.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged(PropertyChangedEventArgs e)
    {
      PropertyChanged.Raise(this, e);
    }

    private void OnPropertyChanged(string propertyName)
    {
      OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
    }

    #endregion
  }
}
