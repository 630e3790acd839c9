namespace De.Lantavo.Tests.Foundation
{
    using De.DorraRo;
    using De.DorraRo.Crypto;
    using Xunit;

    /// <summary>
    /// The rules of the crypto helpers: both sides of a Diffie-Hellman exchange agree, secrets and tokens check.
    /// </summary>
    public class CryptoTests
    {
        [Fact]
        public void BothSidesOfTheKeyExchangeAgreeAndDecryptEachOther()
        {
            using (var snp = new LantavoStrongNumberProvider())
            using (var receiver = new LantavoDiffieHellman(snp, 128))
            using (var sender = new LantavoDiffieHellman(snp, 128))
            {
                var request = receiver.GenerateRequest().ToString();
                var privateRepresentation = receiver.GetPrivateRepresentation();
                var response = sender.GenerateResponse(request);
                var senderKey = response.GetKey();
                receiver.HandleResponse(response.ToString());

                Assert.Equal(senderKey, receiver.GetKey());

                var salt = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
                var encrypted = LantavoCryptoHelper.EncryptStringToBase64DhAes(snp, "secret password", request, salt);
                Assert.Equal("secret password", LantavoCryptoHelper.DecryptStringFromBase64DhAes(snp, encrypted.Item2, encrypted.Item1, privateRepresentation, salt));
            }
        }

        [Fact]
        public void SecretsAndSessionTokensCheckOnlyWithTheRightValues()
        {
            var salt = new LantavoStandardSaltGenerator().GetSalt();
            var secret = LantavoNewTools.CreateSecret(salt, "pa55word");
            Assert.True(LantavoNewTools.CheckSecret(secret, salt, "pa55word"));
            Assert.False(LantavoNewTools.CheckSecret(secret, salt, "password"));

            var oldSalt = new byte[] { 9, 9, 9 };
            var newSalt = new byte[] { 1, 1, 1 };
            var token = LantavoNewTools.CreateToken(oldSalt, secret);
            Assert.True(LantavoNewTools.CheckToken(token, newSalt, oldSalt, secret));
            Assert.False(LantavoNewTools.CheckToken(token, newSalt, new byte[] { 2 }, secret));
        }
    }
}
