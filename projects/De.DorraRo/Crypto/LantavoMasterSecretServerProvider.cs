using System;
using System.Globalization;
using System.IO;

namespace De.DorraRo.Crypto
{
    /// <summary>
    /// The server's side of the master secret: a Diffie-Hellman key pair kept (protected) in the
    /// server's data directory. Clients encrypt with its public key (<see cref="LantavoMasterSecretClientProvider"/>);
    /// the server decrypts with its private key.
    /// </summary>
    public sealed class LantavoMasterSecretServerProvider : ILantavoMasterSecretDecryptionProvider, IDisposable
    {
        /// <summary>
        /// The file of the protected private master key in the data directory.
        /// </summary>
        public const string MasterSecretFileName = "LantavoMasterSecret.dat";

        private readonly LantavoStrongNumberProvider _strongNumberProvider;
        private string _privateServerMasterKey;
        private bool _disposed;

        /// <param name="dataDirectory">The directory of the key file (created if missing).</param>
        /// <param name="saltGenerator">Its random number generator serves the key exchange.</param>
        /// <param name="sessionSaltProvider">The session salts; decryption uses the salt that came with the cipher text.</param>
        public LantavoMasterSecretServerProvider(string dataDirectory, ILantavoSaltGenerator saltGenerator, ILantavoChangingSessionSalt sessionSaltProvider)
        {
            if (string.IsNullOrWhiteSpace(dataDirectory))
            {
                throw new ArgumentNullException("dataDirectory");
            }
            if (saltGenerator == null)
            {
                throw new ArgumentNullException("saltGenerator");
            }

            _strongNumberProvider = new LantavoStrongNumberProvider(saltGenerator.CryptoProvider);
            _privateServerMasterKey = LoadOrCreatePrivateMasterKey(Path.Combine(dataDirectory, MasterSecretFileName));
            using (var dh = new LantavoDiffieHellman(_strongNumberProvider))
            {
                PublicServerMasterKey = dh.GenerateRequest(_privateServerMasterKey).ToString();
            }
        }

        /// <summary>
        /// The public master key that the clients encrypt with.
        /// </summary>
        public string PublicServerMasterKey { get; private set; }

        /// <summary>
        /// Decrypts what a client encrypted with the public master key.
        /// </summary>
        public string Decrypt(string encryptedText, string publicKey, byte[] nonce, byte[] salt)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            return LantavoCryptoHelper.DecryptStringFromBase64DhAesWithNonce(_strongNumberProvider, encryptedText, publicKey, _privateServerMasterKey, salt, nonce);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Secret {0} available", _privateServerMasterKey != null ? string.Empty : "NOT");
        }

        private string LoadOrCreatePrivateMasterKey(string filePath)
        {
            if (File.Exists(filePath))
            {
                try
                {
                    return LantavoCryptoHelper.UnprotectStringFromFile(filePath);
                }
                catch (Exception ex)
                {
                    // Clients fetch the public key again at log-on, so a new key only costs them that.
                    LantavoTracer.TraceException(ex, "The master secret in '{0}' could not be read. A new one is made.", filePath);
                }
            }

            string privateKey;
            using (var dh = new LantavoDiffieHellman(_strongNumberProvider))
            {
                privateKey = dh.GenerateRequest().GetPrivateRepresentation();
            }

            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            LantavoCryptoHelper.ProtectStringToFile(privateKey, filePath);
            LantavoTracer.TraceInfo("A new master secret was stored in '{0}'.", filePath);
            return privateKey;
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (!_disposed)
            {
                _strongNumberProvider.Dispose();
                _privateServerMasterKey = null;
                PublicServerMasterKey = null;
                _disposed = true;
            }
        }

        #endregion // IDisposable Members
    }
}
