namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;
    using System.Security.Principal;
    using De.DorraRo;
    using De.DorraRo.Crypto;

    /// <summary>
    /// The credentials a client sends to sign in. The password travels encrypted with the server's
    /// public master key: the client calls <see cref="SetEncryptedPassword"/>, the server
    /// <see cref="SetDecryptedPassword"/>.
    /// </summary>
    [DataContract]
    public class LantavoCredential : ILantavoCredential
    {
        [DataMember]
        public string Identifier { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public bool PasswordIsHardwareToken { get; set; }

        [DataMember]
        public string PasswordEncrypted { get; set; }

        [DataMember]
        public string PasswordPublicKey { get; set; }

        [DataMember]
        public byte[] PasswordNonce { get; set; }

        [DataMember]
        public byte[] PasswordSalt { get; set; }

        [DataMember]
        public byte[] Token { get; set; }

        [DataMember]
        public byte[] SessionSalt { get; set; }

        [DataMember]
        public byte[] SessionSalt2 { get; set; }

        /// <summary>
        /// Gets or sets the identity that a Windows sign-in has already proven (server side only).
        /// </summary>
        public IIdentity AuthenticatedIdentity { get; set; }

        /// <summary>
        /// Replaces the clear password by its encrypted form.
        /// </summary>
        public void SetEncryptedPassword(ILantavoMasterSecretEncryptionProvider masterSecretEncryptionProvider)
        {
            if (this.Password != null && masterSecretEncryptionProvider != null)
            {
                var encrypted = masterSecretEncryptionProvider.Encrypt(this.Password);
                this.PasswordEncrypted = encrypted.Item2;
                this.PasswordPublicKey = encrypted.Item1;
                this.PasswordNonce = encrypted.Item3;
                this.PasswordSalt = encrypted.Item4;
                this.Password = null;
            }
        }

        public void SetDecryptedPassword(ILantavoMasterSecretDecryptionProvider masterSecretDecryptionProvider)
        {
            if (this.PasswordEncrypted != null && masterSecretDecryptionProvider != null)
            {
                this.Password = masterSecretDecryptionProvider.Decrypt(this.PasswordEncrypted, this.PasswordPublicKey, this.PasswordNonce, this.PasswordSalt);
                this.PasswordEncrypted = null;
            }
        }
    }
}
