/*
 * Encrypts strings to bytes and back with Rijndael, under a key derived by SHA-256 from the salt
 * followed by the password. `Encrypt` and `Decrypt` rebuild the key from the current `Salt` and
 * `Password` on every call, so both sides must hold the same pair. Changing either value between
 * calls changes the key. `Encrypt`'s output, a 16-byte IV followed by the ciphertext, is exactly
 * the layout `Decrypt` reads. The shared instance comes from `Instance`, which can be replaced.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace VelneTro.BRK.BRKCommon
{
    /// <summary>
    /// This class encapsulates all of the encryption compontents for the 
    /// application.  The algorithms, configuration and the keys used are managed
    /// solely by this class.
    /// </summary>
    internal class Crypto
    {
        private static Crypto instance;

        

        private string password;
        private string salt = "SALT_PLACEHOLDER";

        private UTF8Encoding utf8Encoder = new UTF8Encoding();
        private SHA256Managed sha256 = new SHA256Managed();
        private SymmetricAlgorithm encryptionAlgorithm = Rijndael.Create();

        protected Crypto() { }

        public static Crypto Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Crypto();
                }

                return instance;
            }
            set
            {
                instance = value;
            }
        }

        public virtual string Salt
        {
            set
            {
                salt = value;
            }
        }

        public virtual string Password
        {
            set
            {
                password = value;
            }
        }

        public virtual byte[] Encrypt(string stringToEncrypt)
        {
            // SHA-256 always yields 32 bytes, so any salt and password length gives a 256-bit
            // Rijndael key.
            byte[] key = sha256.ComputeHash(utf8Encoder.GetBytes(salt + password));

            // The IV is 16 random bytes, written before the ciphertext, so the same plaintext and
            // key give a different ciphertext each time.
            byte[] initializationVector = new byte[16];
            RandomNumberGenerator.Create().GetBytes(initializationVector);

            // A 16-byte IV matches Rijndael's default 128-bit block.
            ICryptoTransform encryptor = encryptionAlgorithm.CreateEncryptor(key, initializationVector);

            MemoryStream memoryStream = new MemoryStream();
            // The IV is written before the `CryptoStream` is attached, so it stays unencrypted at
            // the front of the output.
            memoryStream.Write(initializationVector, 0, initializationVector.Length);
            CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
            byte[] unencryptedContent = utf8Encoder.GetBytes(stringToEncrypt);
            cryptoStream.Write(unencryptedContent, 0, unencryptedContent.Length);
            // This writes the padded last block. With the default PKCS7 padding, a 5-byte string
            // becomes one 16-byte block, so the result is 32 bytes. A 16-byte string becomes 48
            // bytes.
            cryptoStream.FlushFinalBlock();
            byte[] encryptedContent = memoryStream.ToArray();
            cryptoStream.Close();
            memoryStream.Close();
            return encryptedContent;
        }

        public virtual string Decrypt(byte[] dataToDecrypt)
        {
            byte[] key = sha256.ComputeHash(utf8Encoder.GetBytes(salt + password));

            byte[] initializationVector = new byte[16];
            // This reads back the IV that `Encrypt` placed first. Input shorter than 16 bytes
            // makes `Array.Copy` throw.
            Array.Copy(dataToDecrypt, initializationVector, initializationVector.Length);

            ICryptoTransform decryptor = encryptionAlgorithm.CreateDecryptor(key, initializationVector);

            // The stream views only the bytes after the IV. For example, 32-byte input is
            // decrypted from its last 16 bytes.
            MemoryStream memoryStream = new MemoryStream(dataToDecrypt, initializationVector.Length, dataToDecrypt.Length - initializationVector.Length);
            CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

            byte[] decryptedContent = new byte[dataToDecrypt.Length];  // will always be close to the size of dataToDecrypt
            // The decoded length comes from the count read, not the buffer size, so unused buffer
            // space never reaches the string.
            int decryptedByteCount = cryptoStream.Read(decryptedContent, 0, decryptedContent.Length);
            cryptoStream.Close();
            memoryStream.Close();

            return utf8Encoder.GetString(decryptedContent, 0, decryptedByteCount);
        }
    }
}
