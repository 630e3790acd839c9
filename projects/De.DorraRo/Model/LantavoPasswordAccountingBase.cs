namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;
    using De.DorraRo;

    /// <summary>
    /// Base of the accounting entries that sign in with a password (users and accounting items).
    /// Only the salted secrets are stored; the clear password lives until the secrets are made.
    /// </summary>
    [DataContract(IsReference = true)]
    public abstract class LantavoPasswordAccountingBase : LantavoAccountingBase, IRecognizeCredentials
    {
        /// <summary>
        /// Gets or sets the clear text password; it is never stored.
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public byte[] ServerAuthenticationSalt { get; set; }

        [DataMember]
        public byte[] ServerAuthenticationSecret { get; set; }

        [DataMember]
        public byte[] ClientAuthenticationSalt { get; set; }

        [DataMember]
        public byte[] ClientAuthenticationSecret { get; set; }
    }
}
