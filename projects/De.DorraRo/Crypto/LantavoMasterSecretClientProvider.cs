/*
 * Encrypts text to a server's master key on the client side. It holds the server's public
 * Diffie-Hellman request string and passes it to
 * LantavoCryptoHelper.EncryptStringToBase64DhAesWithNonce. The result carries the client's public
 * DH value, the Base64 ciphertext, the nonce and the salt, which the server needs to decrypt.
 * UpdatePublicServerMasterKey must run before any Encrypt call, or the helper throws
 * ArgumentNullException for the key. The salt is either 32 fresh random bytes or the current
 * session salt, and Dispose releases the number provider and drops the key.
 */
using System;
using System.Globalization;

namespace De.DorraRo.Crypto
{
    public sealed class LantavoMasterSecretClientProvider : ILantavoMasterSecretEncryptionProvider, IDisposable
    {
        private readonly ILantavoSaltGenerator _saltGenerator;
        private readonly ILantavoChangingSessionSalt _sessionSaltProvider;
        private LantavoStrongNumberProvider _strongNumberProvider;
        private bool _disposed;

        public string PublicServerMasterKey { get; private set; }

        public LantavoMasterSecretClientProvider(ILantavoSaltGenerator saltGenerator, ILantavoChangingSessionSalt sessionSaltProvider)
        {
            _saltGenerator = saltGenerator ?? throw new ArgumentNullException("saltGenerator");
            _sessionSaltProvider = sessionSaltProvider ?? throw new ArgumentNullException("sessionSaltProvider");
            // Builds this instance's own number provider on the salt generator's CryptoProvider,
            // and Dispose releases it.
            _strongNumberProvider = new LantavoStrongNumberProvider(_saltGenerator.CryptoProvider);
        }

        public void UpdatePublicServerMasterKey(string key)
        {
            PublicServerMasterKey = key;
        }

        public Tuple<string, string, byte[], byte[]> Encrypt(string plainText)
        {
            byte[] salt = new byte[32];
            // Fills a fresh 32-byte random salt for every call, so each message gets its own IV
            // input.
            _strongNumberProvider.GetBytes(salt);
            return Encrypt(plainText, salt);
        }

        public Tuple<string, string, byte[], byte[]> EncryptWithSessionSalt(string plainText)
        {
            // Uses whatever salt the session provider currently returns, so the receiver must use
            // that same salt to decrypt.
            return Encrypt(plainText, _sessionSaltProvider.GetActualSalt());
        }

        public Tuple<string, string, byte[], byte[]> Encrypt(string plainText, byte[] salt)
        {
            if (salt == null)
            {
                throw new ArgumentNullException("salt");
            }

            Tuple<string, string, byte[]> encryptedMasterKey = LantavoCryptoHelper.EncryptStringToBase64DhAesWithNonce(_strongNumberProvider, plainText, PublicServerMasterKey, salt);
            // Items are the client's public DH value, the Base64 ciphertext, the nonce and the
            // salt, all needed by the receiving side.
            return new Tuple<string, string, byte[], byte[]>(encryptedMasterKey.Item1, encryptedMasterKey.Item2, encryptedMasterKey.Item3, salt);
        }

        public override string ToString()
        {
            // The message includes the word NOT only while no server key has been set.
            return string.Format(CultureInfo.InvariantCulture, "Secret {0} available", PublicServerMasterKey != null ? string.Empty : "NOT");
        }

        #region IDisposable Members

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing && _strongNumberProvider != null)
                {
                    _strongNumberProvider.Dispose();
                }

                // The key is dropped even when Dispose is not called with disposing set, while the
                // provider is released only when it is.
                PublicServerMasterKey = null;

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true); //I am calling you from Dispose, it's safe
            GC.SuppressFinalize(this); //Hey, GC: don't bother calling finalize later
        }

        #endregion // IDisposable Members
    }
}
