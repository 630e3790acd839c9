using System;
using System.Security.Cryptography;

namespace De.DorraRo.Crypto
{
    /// <summary>
    /// Cryptographically strong random bytes from a random number generator (its own or a given one).
    /// </summary>
    public class LantavoStrongRandomNumberProvider : IDisposable
    {
        private readonly RandomNumberGenerator _cryptoProvider;
        private readonly bool _cryptoProviderOwner;
        private bool _disposed;

        public LantavoStrongRandomNumberProvider()
        {
            _cryptoProvider = new RNGCryptoServiceProvider();
            _cryptoProviderOwner = true;
        }

        /// <summary>
        /// Uses the given generator; it is not disposed with this provider.
        /// </summary>
        public LantavoStrongRandomNumberProvider(RandomNumberGenerator cryptoProvider)
        {
            _cryptoProvider = cryptoProvider ?? throw new ArgumentNullException("cryptoProvider");
        }

        /// <summary>
        /// Fills the array with random bytes.
        /// </summary>
        public void GetBytes(byte[] data)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            _cryptoProvider.GetBytes(data);
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                if (_cryptoProviderOwner)
                {
                    _cryptoProvider.Dispose();
                }
                _disposed = true;
            }
            GC.SuppressFinalize(this);
        }
    }
}
