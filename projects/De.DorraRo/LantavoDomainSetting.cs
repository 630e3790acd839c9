using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using De.DorraRo.Crypto;

namespace De.DorraRo
{
  /// <summary>
  /// The connection of the user accounting to a directory service (domain). The password is kept
  /// encrypted with the server's master secret; a clear password (e.g. written into the file by
  /// hand) is encrypted by <see cref="EncryptPassword()"/>.
  /// </summary>
  [DataContract]
  public class LantavoDomainSetting : INotifyPropertyChanged
  {
    private string _serverName;
    private string _container;
    private string _userName;
    private int _serverPollingInterval;
    private bool _allowAuthenticateByCard;
    private LantavoSslUsage _sslUsage;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raised once after a set of changes has been applied (see <see cref="OnObjectChanged"/>).
    /// </summary>
    public event EventHandler ObjectChanged;

    [DataMember]
    public string ServerName { get { return _serverName; } set { SetField(ref _serverName, value); } }

    [DataMember]
    public string Container { get { return _container; } set { SetField(ref _container, value); } }

    [DataMember]
    public string UserName { get { return _userName; } set { SetField(ref _userName, value); } }

    /// <summary>
    /// Gets or sets the interval (ms) in which the domain users are read again; 0 = default.
    /// </summary>
    [DataMember]
    public int ServerPollingInterval { get { return _serverPollingInterval; } set { SetField(ref _serverPollingInterval, value); } }

    [DataMember]
    public bool AllowAuthenticateByCard { get { return _allowAuthenticateByCard; } set { SetField(ref _allowAuthenticateByCard, value); } }

    [DataMember]
    public LantavoSslUsage SslUsage { get { return _sslUsage; } set { SetField(ref _sslUsage, value); } }

    /// <summary>
    /// Gets or sets a clear password; it is only kept until it is encrypted.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public string Password { get; set; }

    [DataMember]
    public string PasswordEncrypted { get; set; }

    [DataMember]
    public byte[] PasswordSalt { get; set; }

    [DataMember]
    public byte[] PasswordNonce { get; set; }

    [DataMember]
    public string PasswordPublicKey { get; set; }

    /// <summary>
    /// Gets the directory groups and the roles their members get.
    /// </summary>
    [DataMember]
    public Dictionary<string, string> GroupToRoleDictionary { get; private set; } = new Dictionary<string, string>();

    /// <summary>
    /// Gets the directory attributes and the user properties they fill.
    /// </summary>
    [DataMember]
    public Dictionary<string, string> AttributeToPropertyDictionary { get; private set; } = new Dictionary<string, string>();

    public ILantavoMasterSecretDecryptionProvider MasterSecretDecryptionProvider { get; set; }

    public ILantavoMasterSecretEncryptionProvider MasterSecretEncryptionProvider { get; set; }

    /// <summary>
    /// A domain is in use once a server is named.
    /// </summary>
    public bool IsActive()
    {
      return !string.IsNullOrWhiteSpace(ServerName);
    }

    /// <summary>
    /// The setting can connect: server, user and a password are given.
    /// </summary>
    public bool IsValid()
    {
      return IsActive() && !string.IsNullOrWhiteSpace(UserName) && (Password != null || PasswordEncrypted != null);
    }

    /// <summary>
    /// Returns the clear password (decrypted with <see cref="MasterSecretDecryptionProvider"/>).
    /// </summary>
    public string GetPassword()
    {
      if (Password == null && PasswordEncrypted != null && MasterSecretDecryptionProvider != null)
      {
        return MasterSecretDecryptionProvider.Decrypt(PasswordEncrypted, PasswordPublicKey, PasswordNonce, PasswordSalt);
      }

      return Password;
    }

    /// <summary>
    /// Encrypts a clear password with <see cref="MasterSecretEncryptionProvider"/>; returns true if it did.
    /// </summary>
    public bool EncryptPassword()
    {
      return EncryptPassword(MasterSecretEncryptionProvider);
    }

    /// <summary>
    /// Encrypts a clear password with the given provider; returns true if it did.
    /// </summary>
    public bool EncryptPassword(ILantavoMasterSecretEncryptionProvider masterSecretEncryptionProvider)
    {
      if (Password == null || masterSecretEncryptionProvider == null)
      {
        return false;
      }

      var encrypted = masterSecretEncryptionProvider.Encrypt(Password);
      PasswordEncrypted = encrypted.Item2;
      PasswordPublicKey = encrypted.Item1;
      PasswordNonce = encrypted.Item3;
      PasswordSalt = encrypted.Item4;
      Password = null;
      return true;
    }

    /// <summary>
    /// Replaces the group to role entries; returns true if they differed.
    /// </summary>
    public bool MergeGroupToRoleDictionary(IDictionary<string, string> dictionary)
    {
      return MergeDictionary(GroupToRoleDictionary, dictionary, nameof(GroupToRoleDictionary));
    }

    /// <summary>
    /// Replaces the attribute to property entries; returns true if they differed.
    /// </summary>
    public bool MergeAttributeToPropertyDictionary(IDictionary<string, string> dictionary)
    {
      return MergeDictionary(AttributeToPropertyDictionary, dictionary, nameof(AttributeToPropertyDictionary));
    }

    /// <summary>
    /// Takes over every value of <paramref name="other"/> (a setting read from file); a missing
    /// setting leaves the defaults. Raises <see cref="ObjectChanged"/> when anything changed.
    /// </summary>
    public void MergeOrInitialize(LantavoDomainSetting other)
    {
      if (other == null)
      {
        return;
      }

      var changed = ServerName != other.ServerName || Container != other.Container || UserName != other.UserName
        || ServerPollingInterval != other.ServerPollingInterval || AllowAuthenticateByCard != other.AllowAuthenticateByCard
        || SslUsage != other.SslUsage || Password != other.Password || PasswordEncrypted != other.PasswordEncrypted
        || PasswordPublicKey != other.PasswordPublicKey;
      ServerName = other.ServerName;
      Container = other.Container;
      UserName = other.UserName;
      ServerPollingInterval = other.ServerPollingInterval;
      AllowAuthenticateByCard = other.AllowAuthenticateByCard;
      SslUsage = other.SslUsage;
      Password = other.Password;
      PasswordEncrypted = other.PasswordEncrypted;
      PasswordSalt = other.PasswordSalt;
      PasswordNonce = other.PasswordNonce;
      PasswordPublicKey = other.PasswordPublicKey;
      changed |= MergeGroupToRoleDictionary(other.GroupToRoleDictionary ?? new Dictionary<string, string>());
      changed |= MergeAttributeToPropertyDictionary(other.AttributeToPropertyDictionary ?? new Dictionary<string, string>());
      if (changed)
      {
        OnObjectChanged();
      }
    }

    public void OnObjectChanged()
    {
      ObjectChanged?.Invoke(this, EventArgs.Empty);
    }

    public override string ToString()
    {
      return string.Format(System.Globalization.CultureInfo.InvariantCulture, "Server='{0}' Container='{1}' User='{2}' Ssl={3}", ServerName, Container, UserName, SslUsage);
    }

    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
      GroupToRoleDictionary = GroupToRoleDictionary ?? new Dictionary<string, string>();
      AttributeToPropertyDictionary = AttributeToPropertyDictionary ?? new Dictionary<string, string>();
    }

    private bool MergeDictionary(Dictionary<string, string> target, IDictionary<string, string> source, string propertyName)
    {
      if (target.Count == source.Count && source.All(x => target.TryGetValue(x.Key, out var value) && value == x.Value))
      {
        return false;
      }

      target.Clear();
      foreach (var item in source)
      {
        target[item.Key] = item.Value;
      }

      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      return true;
    }

    private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
      if (!EqualityComparer<T>.Default.Equals(field, value))
      {
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }
    }
  }
}
