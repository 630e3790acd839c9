/*
 * Encrypts and decrypts strings and bytes in several schemes. RSA with OAEP runs over text bytes
 * XORed with a salt. AES via RijndaelManaged stretches or cuts the key and IV to the provider's
 * sizes. A Diffie-Hellman exchange supplies the key for that AES path. Windows DPAPI protects data
 * at machine scope. Password-derived AES prepends a version byte and a random IV. The DH methods
 * build a LantavoDiffieHellman, take its shared key and call the byte-level AES methods. The
 * "WithNonce" variants XOR a random nonce into the salt to form the IV and return the nonce. Each
 * encrypt/decrypt pair needs the same key, salt, nonce and text encoding to round-trip.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace De.DorraRo.Crypto
{
    /// <summary>
    /// Holds no state beyond the VERSION constant, so its methods can be called in any order and
    /// from any thread.
    /// </summary>
    public static class LantavoCryptoHelper
    {
        /// <summary>
        /// 8 bit, value=1, encrypting function incompatible before version 1
        /// </summary>
        private const byte VERSION = 1;

        /// <summary>
        /// RSA Encryption for plain text data.
        /// </summary>
        /// <param name="plainText">Clear text data.</param>
        /// <param name="salt">Salt to use</param>
        /// <param name="key">Public private key as RSA parameters</param>
        /// <returns>Encrypted bytes</returns>
        public static byte[] EncryptStringToBytesRsa(string plainText, byte[] salt, RSAParameters key)
        {
            // Null gets ArgumentNullException here, and only the empty string reaches the second
            // check below.
            if (plainText == null)
            {
                throw new ArgumentNullException("plainText");
            }
            if (string.IsNullOrEmpty(plainText))
            {
                throw new ArgumentException("Invalid string.", "plainText");
            }

            byte[] encrypted = null;

            using (RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider())
            {
                rsaProvider.ImportParameters(key);

                // Text is turned into bytes with Encoding.Default, so DecryptStringFromBytesRsa
                // must run where the default encoding is the same for the text to come back
                // unchanged.
                byte[] cipherText = Encoding.Default.GetBytes(plainText);

                // A null salt skips the XOR step. A non-null salt is repeated over the bytes, e.g.
                // salt {0x0F} turns {0x41, 0x42} into {0x4E, 0x4D}. An empty salt array makes Xor
                // divide by zero.
                if (salt != null)
                {
                    // Xor changes the array in place, which only touches the fresh array returned
                    // by GetBytes.
                    Xor(cipherText, salt);
                }
                // The second argument selects OAEP padding. The RSA key size caps how many bytes
                // fit, and longer input makes Encrypt throw CryptographicException.
                encrypted = rsaProvider.Encrypt(cipherText, true);

                // Clear releases the provider's key material before the using block disposes it.
                rsaProvider.Clear();
            }
            return encrypted;
        }

        /// <summary>
        /// RSA Decryption for cipher data.
        /// </summary>
        /// <param name="cipherText">Encrypted bytes</param>
        /// <param name="salt">Salt to use</param>
        /// <param name="key">Encryption key as RSA parameters</param>
        /// <returns>Decrypted text</returns>
        public static string DecryptStringFromBytesRsa(byte[] cipherText, byte[] salt, RSAParameters key)
        {
            // An empty array is rejected with ArgumentNullException as well, not
            // ArgumentException.
            if (cipherText == null || cipherText.Length == 0)
            {
                throw new ArgumentNullException("cipherText");
            }

            string plainText = null;

            using (RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider())
            {
                rsaProvider.ImportParameters(key);

                // Decryption needs the private part of the key in the parameters, and must use
                // OAEP padding as the encrypt side does.
                byte[] tmp = rsaProvider.Decrypt(cipherText, true);
                if (salt != null)
                {
                    // XOR with the same salt is its own inverse, so this restores the bytes that
                    // were XORed before encryption.
                    Xor(tmp, salt);
                }
                plainText = Encoding.Default.GetString(tmp);

                rsaProvider.Clear();
            }
            return plainText;
        }

        /// <summary>
        /// AES-256 Encryption for plain text data.
        /// </summary>
        /// <param name="plainText">Clear text data.</param>
        /// <param name="key">The AES key to use</param>
        /// <param name="salt">Salt to use</param>
        /// <returns>Encrypted bytes</returns>
        public static byte[] EncryptStringToBytesAes(string plainText, byte[] key, byte[] salt)
        {
            if (plainText == null)
            {
                throw new ArgumentNullException("plainText");
            }
            if (key == null || key.Length == 0)
            {
                throw new ArgumentNullException("key");
            }
            if (salt == null || salt.Length == 0)
            {
                throw new ArgumentNullException("salt");
            }

            byte[] encrypted = null;

            // RijndaelManaged defaults to a 256-bit key, a 128-bit block (16-byte IV), CBC mode
            // and PKCS7 padding. The adjusted key and IV below are sized from these defaults.
            using (RijndaelManaged aesCryptoProvider = new RijndaelManaged())
            {
                // The key is cycled or cut to 32 bytes and the salt serves as the IV, cycled or
                // cut to 16 bytes. For example, a 20-byte key becomes bytes 0 to 19 followed by
                // bytes 0 to 11.
                ICryptoTransform aesEncryptor = aesCryptoProvider.CreateEncryptor(
                    GetByteArrayWithModifiedLength(key, aesCryptoProvider.Key.Length),
                    GetByteArrayWithModifiedLength(salt, aesCryptoProvider.IV.Length));

                MemoryStream msEncrypt = null;
                CryptoStream csEncrypt = null;

                try
                {
                    msEncrypt = new MemoryStream();
                    csEncrypt = new CryptoStream(msEncrypt, aesEncryptor, CryptoStreamMode.Write);

                    using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                    {
                        // Disposing the StreamWriter also disposes the CryptoStream, so the
                        // reference is cleared to keep finally from disposing it again. If the
                        // StreamWriter constructor throws, the reference is still set and finally
                        // disposes it.
                        csEncrypt = null;
                        // StreamWriter encodes as UTF-8 by default. Closing it at the end of the
                        // using block writes the final padded block.
                        swEncrypt.Write(plainText);
                    }

                    // MemoryStream.ToArray still works after the stream has been closed through
                    // the writer chain, and returns every encrypted byte.
                    encrypted = msEncrypt.ToArray();
                }
                finally
                {
                    if (msEncrypt != null)
                    {
                        msEncrypt.Dispose();
                    }
                    if (csEncrypt != null)
                    {
                        csEncrypt.Dispose();
                    }
                }
            }

            return encrypted;
        }

        /// <summary>
        /// Works like EncryptStringToBytesAes, except that the IV is a fresh random nonce XORed
        /// with the salt. The nonce comes back as Item2 so the receiver can rebuild the same IV.
        /// </summary>
        public static Tuple<byte[], byte[]> EncryptStringToBytesAesWithNonce(string plainText, byte[] key, byte[] salt)
        {
            if (plainText == null)
            {
                throw new ArgumentNullException("plainText");
            }
            if (key == null || key.Length == 0)
            {
                throw new ArgumentNullException("key");
            }
            if (salt == null || salt.Length == 0)
            {
                throw new ArgumentNullException("salt");
            }

            byte[] encrypted;
            byte[] nonce;

            using (RijndaelManaged aesCryptoProvider = new RijndaelManaged())
            {
                aesCryptoProvider.GenerateIV();
                // Keeps its own 16-byte copy of the nonce for the returned tuple.
                nonce = (byte[])aesCryptoProvider.IV.Clone();
                // The result has the nonce's length, with the salt cycled under it. Only the first
                // 16 salt bytes affect the IV, and a salt shorter than 16 bytes repeats.
                byte[] newSalt = CreateXored(nonce, salt);

                // newSalt is already 16 bytes long, so the length adjustment only copies it. The
                // key is cycled or cut to 32 bytes as in the plain variant.
                ICryptoTransform aesEncryptor = aesCryptoProvider.CreateEncryptor(
                    GetByteArrayWithModifiedLength(key, aesCryptoProvider.Key.Length),
                    GetByteArrayWithModifiedLength(newSalt, aesCryptoProvider.IV.Length));

                MemoryStream msEncrypt = null;
                CryptoStream csEncrypt = null;

                try
                {
                    msEncrypt = new MemoryStream();
                    csEncrypt = new CryptoStream(msEncrypt, aesEncryptor, CryptoStreamMode.Write);

                    using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                    {
                        csEncrypt = null;
                        swEncrypt.Write(plainText);
                    }

                    encrypted = msEncrypt.ToArray();
                }
                finally
                {
                    if (msEncrypt != null)
                    {
                        msEncrypt.Dispose();
                    }
                    if (csEncrypt != null)
                    {
                        csEncrypt.Dispose();
                    }
                }
            }

            return new Tuple<byte[], byte[]>(encrypted, nonce);
        }

        /// <summary>
        /// AES-256 Decryption for cipher data.
        /// </summary>
        /// <param name="cipherText">Encrypted bytes</param>
        /// <param name="key">The AES key to use</param>
        /// <param name="salt">Salt to use</param>
        /// <returns>Decrypted data</returns>
        public static string DecryptStringFromBytesAes(byte[] cipherText, byte[] key, byte[] salt)
        {
            // Key and salt must equal those used by EncryptStringToBytesAes. Otherwise the padding
            // check usually fails and ReadToEnd throws CryptographicException.
            if (cipherText == null || cipherText.Length == 0)
            {
                throw new ArgumentNullException("cipherText");
            }
            if (key == null || key.Length == 0)
            {
                throw new ArgumentNullException("key");
            }
            if (salt == null || salt.Length == 0)
            {
                throw new ArgumentNullException("salt");
            }

            string plain = null;

            using (RijndaelManaged aesCryptoProvider = new RijndaelManaged())
            {
                ICryptoTransform aesDecryptor = aesCryptoProvider.CreateDecryptor(
                    GetByteArrayWithModifiedLength(key, aesCryptoProvider.Key.Length),
                    GetByteArrayWithModifiedLength(salt, aesCryptoProvider.IV.Length));

                MemoryStream msDecrypt = null;
                CryptoStream csDecrypt = null;

                try
                {
                    msDecrypt = new MemoryStream(cipherText);
                    csDecrypt = new CryptoStream(msDecrypt, aesDecryptor, CryptoStreamMode.Read);

                    using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                    {
                        // As on the encrypt side, the reader now owns the CryptoStream, so finally
                        // must not dispose it again.
                        csDecrypt = null;
                        // StreamReader reads UTF-8 by default, which matches the StreamWriter on
                        // the encrypt side.
                        plain = srDecrypt.ReadToEnd();
                    }
                }
                finally
                {
                    if (msDecrypt != null)
                    {
                        msDecrypt.Dispose();
                    }
                    if (csDecrypt != null)
                    {
                        csDecrypt.Dispose();
                    }
                }
            }

            return plain;
        }

        /// <summary>
        /// Reverses EncryptStringToBytesAesWithNonce. A null nonce falls back to the salt as IV,
        /// which also decrypts EncryptStringToBytesAes output.
        /// </summary>
        public static string DecryptStringFromBytesAesWithNonce(byte[] cipherText, byte[] key, byte[] salt, byte[] nonce)
        {
            if (cipherText == null || cipherText.Length == 0)
            {
                throw new ArgumentNullException("cipherText");
            }
            if (key == null || key.Length == 0)
            {
                throw new ArgumentNullException("key");
            }
            if (salt == null || salt.Length == 0)
            {
                throw new ArgumentNullException("salt");
            }

            string plain = null;

            using (RijndaelManaged aesCryptoProvider = new RijndaelManaged())
            {
                byte[] newSalt;
                if (nonce != null)
                {
                    // Rebuilds the IV exactly as the encrypt side did: the 16-byte nonce XORed
                    // with the cycled salt.
                    newSalt = CreateXored(nonce, salt);
                }
                else
                {
                    newSalt = salt;
                }
                ICryptoTransform aesDecryptor = aesCryptoProvider.CreateDecryptor(
                    GetByteArrayWithModifiedLength(key, aesCryptoProvider.Key.Length),
                    GetByteArrayWithModifiedLength(newSalt, aesCryptoProvider.IV.Length));

                MemoryStream msDecrypt = null;
                CryptoStream csDecrypt = null;

                try
                {
                    msDecrypt = new MemoryStream(cipherText);
                    csDecrypt = new CryptoStream(msDecrypt, aesDecryptor, CryptoStreamMode.Read);

                    using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                    {
                        csDecrypt = null;
                        plain = srDecrypt.ReadToEnd();
                    }

                }
                finally
                {
                    if (msDecrypt != null)
                    {
                        msDecrypt.Dispose();
                    }
                    if (csDecrypt != null)
                    {
                        csDecrypt.Dispose();
                    }
                }
            }

            return plain;
        }

        /// <summary>
        /// Returns a new array the length of data, with each byte XORed by the salt byte at i
        /// modulo the salt length. For example, data {1, 2, 3} and salt {0xFF, 0x00} give {0xFE,
        /// 0x02, 0xFC}. An empty salt with non-empty data throws DivideByZeroException.
        /// </summary>
        public static byte[] CreateXored(byte[] data, byte[] salt)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (salt == null)
            {
                throw new ArgumentNullException("salt");
            }

            byte[] outData = new byte[data.Length];

            for (int i = 0; i < data.Length; i++)
            {
                outData[i] = (byte)(data[i] ^ salt[i % salt.Length]);
            }

            return outData;
        }

        /// <summary>
        /// In-place form of CreateXored, with the same cycling rule. Calling it twice with the same
        /// salt restores the original bytes.
        /// </summary>
        public static void Xor(byte[] data, byte[] salt)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (salt == null)
            {
                throw new ArgumentNullException("salt");
            }

            for (int i = 0; i < data.Length; i++)
            {
                data[i] = (byte)(data[i] ^ salt[i % salt.Length]);
            }
        }

        /// <summary>
        /// Creates a new byte array of the specified length.
        /// Fills the newly created result array with data 
        /// from the specified input array by cycling through 
        /// the input array until the result array is filled 
        /// with data from the input array.
        /// </summary>
        /// <param name="input">Input data to copy to the new array</param>
        /// <param name="length">Length of the array to be created</param>
        /// <returns>Newly created byte array with the specified length</returns>
        public static byte[] GetByteArrayWithModifiedLength(byte[] input, int length)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            if (length < 0)
            {
                throw new ArgumentException("Value must be >= 0!", "length");
            }

            // A length of 0 returns an empty array. An empty input with a positive length throws
            // DivideByZeroException at the modulo. Example: input {A, B, C} with length 5 gives
            // {A, B, C, A, B}.
            byte[] output = new byte[length];
            for (int i = 0; i < length; i++)
            {
                output[i] = input[i % input.Length];
            }

            return output;
        }

        public static void ResetByteArray(byte[] input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // Uses LongLength so arrays beyond int range are fully zeroed.
            for (long i = 0; i < input.LongLength; i++)
            {
                input[i] = 0;
            }
        }

        /// <summary>
        /// Create base64 strings using DH and AES encryption of the specified plain text.
        /// </summary>
        /// <param name="snp">Strong random generator</param>
        /// <param name="plainText">Clear text data</param>
        /// <param name="publicReceiverDhKey">Key of the client (receiver). One in form "3LKHJGAXHFSM0X3XBRLEIKCP|QCTGVLKENN64U27BB5LI8V6R|28C3V49PV01I1U7YIL0JBAGH|7OESH91BRRJDFV5J9INRMHPR"</param>
        /// <param name="salt">Salt to be used by encryption functions</param>
        /// <returns><see cref="Tuple{T1,T2}"/></returns>
        public static Tuple<string, string> EncryptStringToBase64DhAes(LantavoStrongNumberProvider snp, string plainText, string publicReceiverDhKey, byte[] salt)
        {
            if (snp == null)
            {
                throw new ArgumentNullException("snp");
            }
            if (plainText == null)
            {
                throw new ArgumentNullException("plainText");
            }
            if (publicReceiverDhKey == null)
            {
                throw new ArgumentNullException("publicReceiverDhKey");
            }
            if (salt == null)
            {
                throw new ArgumentNullException("salt");
            }

            // Item1 is the sender's public DH value the receiver needs, and Item2 is the Base64
            // AES ciphertext.
            Tuple<string, string> res = null;

            // Generate a response using the initial public key key
            using (LantavoDiffieHellman serverDh = new LantavoDiffieHellman(snp))
            {
                // GenerateResponse parses the receiver's four-field request, picks a fresh secret,
                // computes the shared key and returns the same object, so response and serverDh
                // are one instance.
                LantavoDiffieHellman response = serverDh.GenerateResponse(publicReceiverDhKey);
                // The shared key bytes become the AES key, cycled or cut to 32 bytes. The salt
                // also becomes the IV, so it must be non-empty or the AES method throws.
                byte[] encrypted = EncryptStringToBytesAes(plainText, response.GetKey(), salt);

                // Must be built inside the using block, because Dispose calls Reset, which sets
                // the string returned by ToString to null.
                res = new Tuple<string, string>(response.ToString(), Convert.ToBase64String(encrypted));
            }

            return res;
        }

        /// <summary>
        /// Same flow as EncryptStringToBase64DhAes. Item3 carries the random nonce, which the
        /// receiver must pass to DecryptStringFromBase64DhAesWithNonce.
        /// </summary>
        public static Tuple<string, string, byte[]> EncryptStringToBase64DhAesWithNonce(LantavoStrongNumberProvider snp, string plainText, string publicReceiverDhKey, byte[] salt)
        {
            if (snp == null)
            {
                throw new ArgumentNullException("snp");
            }
            if (plainText == null)
            {
                throw new ArgumentNullException("plainText");
            }
            if (publicReceiverDhKey == null)
            {
                throw new ArgumentNullException("publicReceiverDhKey");
            }
            if (salt == null)
            {
                throw new ArgumentNullException("salt");
            }

            Tuple<string, string, byte[]> res = null;

            // Generate a response using the initial public key key
            using (LantavoDiffieHellman serverDh = new LantavoDiffieHellman(snp))
            {
                LantavoDiffieHellman response = serverDh.GenerateResponse(publicReceiverDhKey);
                // Item1 is the ciphertext and Item2 the nonce, both produced with the DH shared
                // key.
                Tuple<byte[], byte[]> encrypted = EncryptStringToBytesAesWithNonce(plainText, response.GetKey(), salt);

                res = new Tuple<string, string, byte[]>(response.ToString(), Convert.ToBase64String(encrypted.Item1), encrypted.Item2);
            }

            return res;
        }

        /// <summary>
        /// Decrypts a base64 string using DH and AES decryption.
        /// </summary>
        /// <param name="snp">Strong random generator</param>
        /// <param name="encryptedText">Encrypted data as base64 string</param>
        /// <param name="publicSenderDhKey">Key of the client (sender). One in form "3LKHJGAXHFSM0X3XBRLEIKCP|QCTGVLKENN64U27BB5LI8V6R|28C3V49PV01I1U7YIL0JBAGH|7OESH91BRRJDFV5J9INRMHPR"</param>
        /// <param name="privateReceiverDhKey">Key of the server (receiver) with private key. One in form "3LKHJGAXHFSM0X3XBRLEIKCP|QCTGVLKENN64U27BB5LI8V6R|28C3V49PV01I1U7YIL0JBAGH|7OESH91BRRJDFV5J9INRMHPR"</param>
        /// <param name="salt">Salt to be used by encryption functions</param>
        /// <returns>Decrypted text</returns>
        public static string DecryptStringFromBase64DhAes(LantavoStrongNumberProvider snp, string encryptedText, string publicSenderDhKey, string privateReceiverDhKey, byte[] salt)
        {
            if (snp == null)
            {
                throw new ArgumentNullException("snp");
            }
            if (encryptedText == null)
            {
                throw new ArgumentNullException("encryptedText");
            }
            if (publicSenderDhKey == null)
            {
                throw new ArgumentNullException("publicSenderDhKey");
            }
            if (privateReceiverDhKey == null)
            {
                throw new ArgumentNullException("privateReceiverDhKey");
            }
            if (salt == null)
            {
                throw new ArgumentNullException("salt");
            }

            string res = null;

            // Restore the request from the private key and handle the sender's response
            using (LantavoDiffieHellman receiverDh = new LantavoDiffieHellman(snp))
            {
                // The private string's fourth field is taken as this side's secret, so it must
                // come from GetPrivateRepresentation and not from the public request. The snp is
                // not owned here and is not disposed with receiverDh.
                LantavoDiffieHellman response = receiverDh.GenerateRequest(privateReceiverDhKey);
                // Computes the shared key from the sender's public value, then clears prime, g and
                // secret. _key survives, so GetKey below still works.
                response.HandleResponse(publicSenderDhKey);

                // A wrong key or salt usually surfaces as CryptographicException. Malformed Base64
                // throws FormatException.
                res = DecryptStringFromBytesAes(Convert.FromBase64String(encryptedText), response.GetKey(), salt);
            }

            return res;
        }

        public static string DecryptStringFromBase64DhAesWithNonce(LantavoStrongNumberProvider snp, string encryptedText, string publicSenderDhKey, string privateReceiverDhKey, byte[] salt, byte[] nonce)
        {
            if (snp == null)
            {
                throw new ArgumentNullException("snp");
            }
            if (encryptedText == null)
            {
                throw new ArgumentNullException("encryptedText");
            }
            if (publicSenderDhKey == null)
            {
                throw new ArgumentNullException("publicSenderDhKey");
            }
            if (privateReceiverDhKey == null)
            {
                throw new ArgumentNullException("privateReceiverDhKey");
            }
            if (salt == null)
            {
                throw new ArgumentNullException("salt");
            }

            string res = null;

            // Restore the request from the private key and handle the sender's response
            using (LantavoDiffieHellman receiverDh = new LantavoDiffieHellman(snp))
            {
                // Restores this side's state from its private string, then derives the shared key
                // as in DecryptStringFromBase64DhAes.
                LantavoDiffieHellman response = receiverDh.GenerateRequest(privateReceiverDhKey);
                response.HandleResponse(publicSenderDhKey);

                // A null nonce is passed through and decrypts with the plain salt as IV.
                res = DecryptStringFromBytesAesWithNonce(Convert.FromBase64String(encryptedText), response.GetKey(), salt, nonce);
            }

            return res;
        }

        /// <summary>
        /// Encrypts data using DataProtectionScope.LocalMachine
        /// </summary>
        /// <param name="data">Data to encrypt</param>
        /// <returns>Array containing encrypted information</returns>
        public static byte[] ProtectStringToByteArray(string data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            byte[] clearData = Encoding.UTF8.GetBytes(data);
            // Machine scope binds the data to this computer, not to the current user, so
            // unprotecting must happen on the same machine. No extra entropy is used.
            byte[] encryptedData = ProtectedData.Protect(clearData, null, DataProtectionScope.LocalMachine);
            // Only the temporary byte copy is zeroed. The input string stays in memory as it was.
            ResetByteArray(clearData);
            return encryptedData;
        }

        /// <summary>
        /// Decrypts data using DataProtectionScope.LocalMachine
        /// </summary>
        /// <param name="data">Encrypted data</param>
        /// <returns>Decrypted string</returns>
        public static string UnprotectByteArrayToString(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // Throws CryptographicException when the data was protected on another machine or has
            // been altered.
            byte[] unprotectedData = ProtectedData.Unprotect(data, null, DataProtectionScope.LocalMachine);
            string result = Encoding.UTF8.GetString(unprotectedData);

            // Zeroes the decrypted byte copy. The returned string still holds the plain text.
            ResetByteArray(unprotectedData);
            return result;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Normal program flow")]
        public static void ProtectStringToFile(string data, string filePath)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            // Only the empty string reaches this check, since null was rejected above.
            if (string.IsNullOrEmpty(data))
            {
                throw new ArgumentException("data");
            }
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("filePath");
            }

            // Overwrites any existing file at filePath. The bytes are UTF-8 text protected at
            // machine scope, matching UnprotectStringFromFile.
            File.WriteAllBytes(filePath, ProtectedData.Protect(Encoding.UTF8.GetBytes(data), null, DataProtectionScope.LocalMachine));
        }

        public static string UnprotectStringFromFile(string filePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("filePath");
            }

            // Reads the whole file into memory, and throws the usual File exceptions when it is
            // missing or unreadable.
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(File.ReadAllBytes(filePath), null, DataProtectionScope.LocalMachine));
        }

        /// <summary>
        /// Encrypts data using RijndaelManaged (AES) and generates first a random initialization vector. This vector will be prepended to the array.
        /// </summary>
        /// <param name="clearData">Data to encrypt</param>
        /// <param name="key">Key to use for encryption</param>
        /// <returns>Array containing encrypted information</returns>
        private static byte[] EncryptData(byte[] clearData, byte[] key)
        {
            if (clearData == null)
            {
                throw new ArgumentNullException("clearData");
            }
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            // Rijndael.Create uses a 128-bit block, so the IV is 16 bytes. The key must be a valid
            // AES length, and callers pass 32 bytes.
            Rijndael aes = Rijndael.Create();
            aes.Key = key;
            aes.GenerateIV();

            using (MemoryStream cipherStream = new MemoryStream())
            {
                // Output layout is one version byte, then the 16-byte IV, then the ciphertext. For
                // example, 5 bytes of clear data pad to one 16-byte block, giving 1 + 16 + 16 = 33
                // bytes.
                cipherStream.WriteByte(VERSION);
                cipherStream.Write(aes.IV, 0, aes.IV.Length);
                using (CryptoStream crStream = new CryptoStream(cipherStream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    crStream.Write(clearData, 0, clearData.Length);
                    // Writes the padded final block before the CryptoStream is disposed. Disposing
                    // closes cipherStream, but ToArray still returns its contents.
                    crStream.FlushFinalBlock();
                }

                return cipherStream.ToArray();
            }
        }

        /// <summary>
        /// Decrypts data using RijndaelManaged (AES). The initialization vector is extracted
        /// from the encrypted data rather than passed separately.
        /// </summary>
        /// <param name="cipherData">Data to decrypt</param>
        /// <param name="key">Key to use for decryption</param>
        /// <returns>Data as byte array</returns>
        private static byte[] DecryptData(byte[] cipherData, byte[] key)
        {
            if (cipherData == null)
            {
                throw new ArgumentNullException("cipherData");
            }
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            Rijndael aes = Rijndael.Create();
            aes.Key = key;

            using (MemoryStream plainStream = new MemoryStream())
            {
                // Copies only the 17-byte header (version plus IV) so that it can be read back.
                // Input shorter than 17 bytes makes Write throw ArgumentException.
                plainStream.Write(cipherData, 0, aes.IV.Length + 1);
                plainStream.Seek(0, SeekOrigin.Begin);

                if (plainStream.ReadByte() != VERSION)
                {
                    throw new InvalidOperationException("Wrong version");
                }
                byte[] iv = new byte[aes.IV.Length];
                plainStream.Read(iv, 0, iv.Length);
                aes.IV = iv;

                // Empties the stream so the decrypted output is written from the start.
                // SetLength(0) also moves the position back to 0.
                plainStream.SetLength(0);
                using (CryptoStream crStream = new CryptoStream(plainStream, aes.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    // Decrypts everything after the header.
                    crStream.Write(cipherData, aes.IV.Length + 1, cipherData.Length - (aes.IV.Length + 1));
                    // Checks and strips the padding. A wrong key usually fails here with
                    // CryptographicException, which CheckToken turns into false.
                    crStream.FlushFinalBlock();
                }

                return plainStream.ToArray();
            }
        }

        /// <summary>
        /// Encrypts a piece of data using a password.
        /// </summary>
        /// <param name="clearText">Data to encrypt</param>
        /// <param name="password">Password (key) to encrypt data</param>
        /// <returns>Encrypted data</returns>
        public static string EncryptString(string clearText, string password)
        {
            if (string.IsNullOrEmpty(clearText))
            {
                throw new ArgumentException("String is null or empty", "clearText");
            }

            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentException("String is null or empty", "password");
            }

            byte[] cipherData;
            byte[] clearData = Encoding.UTF8.GetBytes(clearText);
            // The same fixed 13-byte salt appears in all four password methods. It must stay
            // identical across them, or earlier output can no longer be decrypted.
            byte[] salt = new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c };

            using (PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, salt))
            {
                // Takes 32 bytes from PasswordDeriveBytes as the AES-256 key. The same password
                // always yields the same key, so outputs differ only through the random IV in
                // EncryptData.
                cipherData = EncryptData(clearData, pdb.GetBytes(32));
            }

            return Convert.ToBase64String(cipherData);
        }

        /// <summary>
        /// Decrypts an encrypted data array using a password.
        /// </summary>
        /// <param name="cipherText">Data to decrypt</param>
        /// <param name="password">Password (key) to decrypt data with</param>
        /// <returns>Decrypted data</returns>
        public static string DecryptString(string cipherText, string password)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                throw new ArgumentException("String is null or empty", "cipherText");
            }

            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentException("String is null or empty", "password");
            }

            byte[] clearData;
            byte[] cipherData = Convert.FromBase64String(cipherText);
            byte[] salt = new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c };

            using (PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, salt))
            {
                // Derives the same 32-byte key as EncryptString from the same password and salt,
                // then removes the version byte and IV header.
                clearData = DecryptData(cipherData, pdb.GetBytes(32));
            }

            return Encoding.UTF8.GetString(clearData);
        }

        /// <summary>
        /// Creates a token using the specified password as its key.
        /// </summary>
        /// <param name="password">Data to encrypt and encryption key</param>
        /// <returns>Token</returns>
        public static string CreateToken(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentException("String is null or empty", "password");
            }

            byte[] cipherData;
            // The password is both the data encrypted and the source of the key, so CheckToken can
            // verify it by decrypting and comparing.
            byte[] clearData = Encoding.UTF8.GetBytes(password);
            byte[] salt = new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c };

            using (PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, salt))
            {
                cipherData = EncryptData(clearData, pdb.GetBytes(32));
            }

            return Convert.ToBase64String(cipherData);
        }

        /// <summary>
        /// Given a password and the token, will decrypt the token and compare against the given password.
        /// </summary>
        /// <param name="password">Password used to encrypt the token</param>
        /// <param name="token">Token to check against password given</param>
        /// <returns>True if password passes, false otherwise</returns>
        public static bool CheckToken(string password, string token)
        {
            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentException("String is null or empty", "password");
            }

            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentException("String is null or empty", "token");
            }

            byte[] clearData;
            // Runs outside the try block, so a token that is not Base64 throws FormatException
            // instead of returning false.
            byte[] cipherData = Convert.FromBase64String(token);
            byte[] salt = new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c };

            using (PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, salt))
            {
                try
                {
                    // Only CryptographicException yields false. A wrong version byte
                    // (InvalidOperationException) or a token shorter than 17 bytes
                    // (ArgumentException) still propagates.
                    clearData = DecryptData(cipherData, pdb.GetBytes(32));
                }
                catch (CryptographicException)
                {
                    return false;
                }
            }

            // The decrypted text must equal the password under an invariant-culture comparison.
            return password.Equals(Encoding.UTF8.GetString(clearData), StringComparison.InvariantCulture);
        }
    }
}
