using System.Collections.Generic;
using System.Runtime.Serialization;
using De.DorraRo.Crypto;

namespace De.DorraRo
{
  /// <summary>
  /// The user accounting setting as the service carries it. A value left null is not changed when
  /// the setting is merged on the server.
  /// </summary>
  [DataContract]
  public class LantavoUserAccountingSetting
  {
    [DataMember]
    public bool? IsAnonymousUsageAllowed { get; set; }

    [DataMember]
    public bool? EnforceSecuredPrint { get; set; }

    [DataMember]
    public bool? ClearAccountingAfterSubmitPrint { get; set; }

    [DataMember]
    public bool? ClearAccountingAfterSubmitCopy { get; set; }

    [DataMember]
    public bool? ClearAccountingAfterSubmitScan { get; set; }

    [DataMember]
    public int? DomainServerPollingInterval { get; set; }

    [DataMember]
    public string DomainServerName { get; set; }

    [DataMember]
    public string DomainContainer { get; set; }

    [DataMember]
    public bool? DomainAllowAuthenticateByCard { get; set; }

    [DataMember]
    public string DomainUserName { get; set; }

    /// <summary>
    /// Gets or sets the clear domain password (client side, before <see cref="SetEncryptedPassword"/>).
    /// </summary>
    [DataMember]
    public string DomainPassword { get; set; }

    [DataMember]
    public string DomainPasswordEncrypted { get; set; }

    [DataMember]
    public byte[] DomainPasswordSalt { get; set; }

    [DataMember]
    public byte[] DomainPasswordNonce { get; set; }

    [DataMember]
    public string DomainPasswordPublicKey { get; set; }

    [DataMember]
    public Dictionary<string, string> DomainGroupToRoleDictionary { get; set; } = new Dictionary<string, string>();

    [DataMember]
    public bool DomainGroupToRoleDictionaryIsValid { get; set; }

    [DataMember]
    public Dictionary<string, string> DomainAttributeToPropertyDictionary { get; set; } = new Dictionary<string, string>();

    [DataMember]
    public bool DomainAttributeToPropertyDictionaryIsValid { get; set; }

    /// <summary>
    /// Gets or sets the restrictions of the accounting fields by tag id.
    /// </summary>
    [DataMember]
    public Dictionary<int, LantavoAccountingFieldRestriction> FieldRestriction { get; set; } = new Dictionary<int, LantavoAccountingFieldRestriction>();

    /// <summary>
    /// Gets or sets new names of the accounting fields by tag id.
    /// </summary>
    [DataMember]
    public Dictionary<int, string> FieldNames { get; set; } = new Dictionary<int, string>();

    /// <summary>
    /// Replaces the clear domain password by its encrypted form.
    /// </summary>
    public void SetEncryptedPassword(ILantavoMasterSecretEncryptionProvider masterSecretEncryptionProvider)
    {
      if (DomainPassword != null && masterSecretEncryptionProvider != null)
      {
        var encrypted = masterSecretEncryptionProvider.Encrypt(DomainPassword);
        DomainPasswordEncrypted = encrypted.Item1;
        DomainPasswordPublicKey = encrypted.Item2;
        DomainPasswordNonce = encrypted.Item3;
        DomainPasswordSalt = encrypted.Item4;
        DomainPassword = null;
      }
    }

    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
      DomainGroupToRoleDictionary = DomainGroupToRoleDictionary ?? new Dictionary<string, string>();
      DomainAttributeToPropertyDictionary = DomainAttributeToPropertyDictionary ?? new Dictionary<string, string>();
      FieldRestriction = FieldRestriction ?? new Dictionary<int, LantavoAccountingFieldRestriction>();
      FieldNames = FieldNames ?? new Dictionary<int, string>();
    }
  }
}
