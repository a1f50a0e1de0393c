/*
 * Checks that bytes encrypted by EncryptorTripleDes come back unchanged with the same key and IV,
 * and do not come back with another key.
 */
using System.Linq;
using System.Text;
using GarmeRia.FileSystem.Common;
using Xunit;

namespace CATI.Tests.FileSystem
{
    /// <summary>
    /// The recordings are encrypted with <see cref="EncryptorTripleDes"/> before upload: only the key they were encrypted with reads them back.
    /// </summary>
    public class EncryptorTripleDesTests
    {
        private const string Key = "0123456789abcdefghijklmn";
        private const string OtherKey = "nmlkjihgfedcba9876543210";
        /// <summary>
        /// Every instance here uses this IV, so only the key differs between the two decryptions.
        /// </summary>
        private const string IV = "ivector8";

        [Fact]
        public void EncryptedBytesComeBackOnlyWithTheSameKey()
        {
            var source = Encoding.ASCII.GetBytes("interview recording bytes");
            var encrypted = new EncryptorTripleDes(Key, IV).Encrypt(source);

            Assert.False(encrypted.SequenceEqual(source));
            Assert.Equal(source, new EncryptorTripleDes(Key, IV).Decrypt(encrypted));

            byte[] withOtherKey = null;
            var error = Record.Exception(() => withOtherKey = new EncryptorTripleDes(OtherKey, IV).Decrypt(encrypted));
            // A wrong key may throw or return other bytes, and either outcome passes; withOtherKey
            // is read only when nothing was thrown.
            Assert.True(error != null || !withOtherKey.SequenceEqual(source));
        }
    }
}
