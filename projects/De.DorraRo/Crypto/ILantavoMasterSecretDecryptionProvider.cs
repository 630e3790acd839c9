namespace De.DorraRo.Crypto
{
    /// <summary>
    /// Decrypts what a client encrypted with <see cref="ILantavoMasterSecretEncryptionProvider"/>
    /// (the parts of its result: cipher text, public key, nonce, salt).
    /// </summary>
    public interface ILantavoMasterSecretDecryptionProvider
    {
        string Decrypt(string encryptedText, string publicKey, byte[] nonce, byte[] salt);
    }
}
