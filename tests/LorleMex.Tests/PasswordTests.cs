/*
 * Round trips text through AtxClient's password-based encryption. It covers EncodeByPwd and
 * DecodeByPwd, then the AES, Triple DES, DES and RC2 pairs. Each decrypt call takes what the
 * previous call left in BRAMERO_envEncodedData.
 */
using LorleMex;
using Xunit;

namespace LorleMex.Tests
{
    public class PasswordTests
    {
        /// <summary>
        /// Only algorithm 7 is run.
        /// </summary>
        [Theory]
        [InlineData(7)]
        public void EncodeByPwdThenDecodeByPwdGivesTheTextBack(int alg)
        {
            AtxClient client = new AtxClient();
            Assert.True(client.EncodeByPwd("signed 測試", "secret", alg, "1"), client.errorMessage);
            // With "1", the decoded data comes back as hex of the Big5 bytes, so BigFive turns it
            // into text again.
            Assert.True(client.DecodeByPwd(client.BRAMERO_envEncodedData, "secret", "1"), client.errorMessage);
            Assert.Equal("signed 測試", BigFive(client.BRAMERO_envDecodedData));
        }

        [Fact]
        public void DecodeByPwdWithAWrongPasswordFails()
        {
            AtxClient client = new AtxClient();
            Assert.True(client.EncodeByPwd("text", "secret"));
            // Decoding with a password other than the one used to encode fails and leaves an error
            // message.
            Assert.False(client.DecodeByPwd(client.BRAMERO_envEncodedData, "wrong"));
            Assert.NotEqual("", client.errorMessage);
        }

        [Fact]
        public void SymmetricCiphersByPasswordRoundTrip()
        {
            AtxClient client = new AtxClient();
            Assert.True(client.AESEncryptByPwd("plain text", "pw", "1"), client.errorMessage);
            // Unlike DecodeByPwd, these pairs give the decrypted text as a plain string, so it is
            // compared directly.
            Assert.True(client.AESDecryptByPwd((string)client.BRAMERO_envEncodedData, "pw", "1"), client.errorMessage);
            Assert.Equal("plain text", client.BRAMERO_envDecodedData);

            Assert.True(client.TripleDESEncryptByPwd("3des text", "pw", "1"), client.errorMessage);
            Assert.True(client.TripleDESDecryptByPwd((string)client.BRAMERO_envEncodedData, "pw", "1"), client.errorMessage);
            Assert.Equal("3des text", client.BRAMERO_envDecodedData);

            Assert.True(client.DESEncryptByPwd("des text", "pw", "1"), client.errorMessage);
            Assert.True(client.DESDecryptByPwd((string)client.BRAMERO_envEncodedData, "pw", "1"), client.errorMessage);
            Assert.Equal("des text", client.BRAMERO_envDecodedData);

            Assert.True(client.RC2EncryptByPwd("rc2 text", "pw", "1"), client.errorMessage);
            Assert.True(client.RC2DecryptByPwd((string)client.BRAMERO_envEncodedData, "pw", "1"), client.errorMessage);
            Assert.Equal("rc2 text", client.BRAMERO_envDecodedData);
        }

        /// <summary>
        /// Reads a hex string as code page 950 text. Each pair of hex digits is one byte, so "41"
        /// gives "A".
        /// </summary>
        internal static string BigFive(string hex)
        {
            return System.Text.Encoding.GetEncoding(950).GetString(TestPki.Hex(hex));
        }
    }
}
