using System.Security.Cryptography;

namespace De.DorraRo.Crypto
{
    /// <summary>
    /// Creates random salts of 32 bytes.
    /// </summary>
    public sealed class LantavoStandardSaltGenerator : ILantavoSaltGenerator
    {
        private const int _SALT_LENGTH = 32;

        public RandomNumberGenerator CryptoProvider { get; } = new RNGCryptoServiceProvider();

        public byte[] GetSalt()
        {
            var salt = new byte[_SALT_LENGTH];
            CryptoProvider.GetBytes(salt);
            return salt;
        }
    }
}
