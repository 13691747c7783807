/*
 * Round-trips text and NodeDocument arrays through Encryptor and then Decryptor, with a given key
 * and with an empty key. A further test checks that a wrong key and an empty source each fail with
 * a fault written to the log.
 */
using System.Linq;
using System.Text;
using Node.Core.Document;
using Node.Core.API;
using Xunit;
using static DataFlow.PlugIn.Common.Tests.Steps;

namespace DataFlow.PlugIn.Common.Tests
{
    public class EncryptorTests
    {
        [Theory]
        [InlineData("k1")]
        [InlineData("")]
        public void TextRoundTripsWithTheKeyOrTheDefaultKey(string key)
        {
            OperationLog log = NewLog();
            var secret = Run(new Encryptor(), log, Previous("source", "letter.txt", Encoding.UTF8.GetBytes("Dear node,")), Par("secureKey", key));
            // The encrypted output is a string in which the plain text no longer appears.
            Assert.DoesNotContain("Dear", (string)secret.ParameterValue);
            var plain = Run(new Decryptor(), log, Previous("source", "output", secret.ParameterValue), Par("secureKey", key));
            Assert.Equal("Dear node,", plain.ParameterValue);
        }

        [Fact]
        public void DocumentsAreEncryptedAndDecryptedInPlace()
        {
            OperationLog log = NewLog();
            var docs = new[] { new NodeDocument { name = "a.bin", type = "BIN", content = new byte[] { 0, 1, 2, 255 } }, new NodeDocument { name = "b.txt", type = "FLAT", content = Encoding.UTF8.GetBytes("b") } };
            // The documents come back as an array in the same order, with each content encrypted
            // in place.
            var secret = (NodeDocument[])Run(new Encryptor(), log, Previous("source", "docs", docs), Par("secureKey", "k2")).ParameterValue;
            Assert.NotEqual(new byte[] { 0, 1, 2, 255 }, secret[0].content);
            var plain = (NodeDocument[])Run(new Decryptor(), log, Previous("source", "docs", secret), Par("secureKey", "k2")).ParameterValue;
            // Binary content, including the byte values 0 and 255, comes back exactly.
            Assert.Equal(new byte[] { 0, 1, 2, 255 }, plain[0].content);
            Assert.Equal("b", Encoding.UTF8.GetString(plain[1].content));
        }

        [Fact]
        public void TheWrongKeyFailsWithItsFaultLogged()
        {
            OperationLog log = NewLog();
            var secret = Run(new Encryptor(), log, Par("source", "text"), Par("secureKey", "k1"));
            // With key k3 instead of k1 the decryption throws a CryptographicException. Its fault
            // is entries[1] because entries[0] is the Encryptor's Done entry.
            Fails(new Decryptor(), log, Par("source", secret.ParameterValue), Par("secureKey", "k3"));
            // The empty source gives the third entry, entries[2], which is a Failed entry.
            Assert.Equal("The source for encryptor is empty!", Fails(new Encryptor(), log, Par("source", ""), Par("secureKey", "k1")).Message);
            var entries = Entries(log);
            Assert.StartsWith("Decryptor: There is a problem in decryptor process. - System.Security.Cryptography.CryptographicException", entries[1][1]);
            Assert.Equal("Failed", entries[2][0]);
        }
    }
}
