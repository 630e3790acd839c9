using System.Security.Cryptography;

namespace De.DorraRo.Crypto
{
    /// <summary>
    /// Creates random salts.
    /// </summary>
    public interface ILantavoSaltGenerator
    {
        /// <summary>
        /// The random number generator of the salts.
        /// </summary>
        RandomNumberGenerator CryptoProvider { get; }

        /// <summary>
        /// A new random salt.
        /// </summary>
        byte[] GetSalt();
    }
}
