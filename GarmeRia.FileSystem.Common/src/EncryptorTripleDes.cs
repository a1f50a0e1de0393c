/*
 * Encrypts and decrypts byte arrays with Triple DES, using the ASCII bytes of the constructor's
 * key and IV strings. Each call builds a fresh provider from the stored key and IV, so an instance
 * keeps no cipher state between calls. The string overloads convert through ASCII on the way in
 * and on the way out.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace GarmeRia.FileSystem.Common
{
    public class EncryptorTripleDes :IEncryptor
    {
        private readonly byte[] _encryptionKey;
        private readonly byte[] _iv;

        public EncryptorTripleDes(string encryptionKey, string IV)
        {
            if (string.IsNullOrEmpty(encryptionKey))
            {
                throw new ArgumentNullException(nameof(encryptionKey), @"'encryptionKey' parameter cannot be null.");
            }

            // The key length is not checked here. Setting Key on the provider in Encrypt or
            // Decrypt throws if the ASCII bytes are not a Triple DES key size (16 or 24 bytes).
            _encryptionKey = Encoding.ASCII.GetBytes(encryptionKey);

            if (string.IsNullOrEmpty(IV))
            {
                throw new ArgumentException(@"'IV' parameter cannot be null or empty.", nameof(IV));
            }

            _iv = Encoding.ASCII.GetBytes(IV);
        }

        public byte[] Decrypt(byte[] source)
        {
            var tdes = new TripleDESCryptoServiceProvider
            {
                Key = _encryptionKey,
                IV = _iv,
            };

            return tdes.CreateDecryptor().TransformFinalBlock(source, 0, source.Length);
        }

        public string DecryptToString(byte[] source)
        {
            return Encoding.ASCII.GetString(Decrypt(source));
        }

        public byte[] Encrypt(byte[] source)
        {
            var tdes = new TripleDESCryptoServiceProvider
                       {
                           Key = _encryptionKey,
                           IV = _iv,
                       };

            return tdes.CreateEncryptor().TransformFinalBlock(source, 0, source.Length);
        }

        public byte[] Encrypt(string source)
        {
            var sourceMessage = Encoding.ASCII.GetBytes(source);
            return Encrypt(sourceMessage);
        }

    }
}
