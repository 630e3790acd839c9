using De.DorraRo.Crypto;

namespace De.DorraRo
{
    /// <summary>
    /// The credentials a client signs in with: an identifier and either a password (encrypted on the
    /// way), a card number (hardware token) or a token made from the session salts.
    /// </summary>
    public interface ILantavoCredential
    {
        string Identifier { get; }

        /// <summary>
        /// Gets the clear password, once <see cref="SetDecryptedPassword"/> has been called.
        /// </summary>
        string Password { get; }

        /// <summary>
        /// Gets whether <see cref="Password"/> holds a card number.
        /// </summary>
        bool PasswordIsHardwareToken { get; }

        byte[] Token { get; }

        byte[] SessionSalt { get; }

        byte[] SessionSalt2 { get; }

        /// <summary>
        /// Decrypts the password sent by the client; further calls change nothing.
        /// </summary>
        void SetDecryptedPassword(ILantavoMasterSecretDecryptionProvider masterSecretDecryptionProvider);
    }
}
