/*
 * Checks that MxDesCrypter returns the original bytes after a round trip, both with a password and
 * with an empty one, and that decrypting with a different password or after changing one bit
 * throws CryptographicException.
 */
using System.Linq;
using System.Security.Cryptography;
using Jalmenex.MxProtocolCommon.Cryptography;
using Xunit;

namespace ReplicationUtility.Tests.Part002
{
    public class MxDesCrypterTests
    {
        private readonly MxDesCrypter _crypter = new MxDesCrypter();
        /// <summary>
        /// Thirteen bytes (0, 7, 14, … 84) are not a multiple of 8, so the cipher has to pad the
        /// data up to whole blocks.
        /// </summary>
        private static readonly byte[] Data = Enumerable.Range(0, 13).Select(i => (byte)(i * 7)).ToArray();

        [Theory]
        [InlineData("пароль")]
        [InlineData("")] // no password: the default key
        public void Decrypt_RestoresWhatEncryptWrote(string password)
        {
            var cipher = _crypter.Encrypt(Data, password);

            // The cipher is made of whole 8-byte blocks, and its first 13 bytes must differ from
            // the plain data.
            Assert.Equal(0, cipher.Length % 8);
            Assert.NotEqual(Data, cipher.Take(Data.Length));
            Assert.Equal(Data, _crypter.Decrypt(cipher, password));
        }

        [Fact]
        public void Decrypt_FailsTheCrcCheck_UnderAnotherPasswordOrWhenAltered()
        {
            var cipher = _crypter.Encrypt(Data, "right");

            Assert.Throws<CryptographicException>(() => _crypter.Decrypt(cipher, "wrong"));
            // Flipping the lowest bit of the fourth byte must also be caught, even with the right
            // password.
            cipher[3] ^= 1;
            Assert.Throws<CryptographicException>(() => _crypter.Decrypt(cipher, "right"));
        }
    }
}
