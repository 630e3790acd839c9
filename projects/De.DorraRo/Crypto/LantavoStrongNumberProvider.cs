using System.Security.Cryptography;

namespace De.DorraRo.Crypto
{
    /// <summary>
    /// The random number provider of the Diffie-Hellman key exchange and the master secret encryption.
    /// </summary>
    public class LantavoStrongNumberProvider : LantavoStrongRandomNumberProvider
    {
        public LantavoStrongNumberProvider()
        {
        }

        public LantavoStrongNumberProvider(RandomNumberGenerator cryptoProvider)
            : base(cryptoProvider)
        {
        }
    }
}
