using System;

namespace De.DorraRo.Crypto
{
    /// <summary>
    /// Encrypts texts (e.g. passwords) for the server with the server's public master key.
    /// </summary>
    public interface ILantavoMasterSecretEncryptionProvider
    {
        /// <summary>
        /// The public master key of the server (Diffie-Hellman request).
        /// </summary>
        string PublicServerMasterKey { get; }

        void UpdatePublicServerMasterKey(string key);

        /// <summary>
        /// Encrypts with a new random salt: (public key of the response, cipher text, nonce, salt).
        /// </summary>
        Tuple<string, string, byte[], byte[]> Encrypt(string plainText);

        /// <summary>
        /// Encrypts with the actual session salt.
        /// </summary>
        Tuple<string, string, byte[], byte[]> EncryptWithSessionSalt(string plainText);

        Tuple<string, string, byte[], byte[]> Encrypt(string plainText, byte[] salt);
    }
}
