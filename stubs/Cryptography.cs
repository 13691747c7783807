// Stand-in for the node's encryption helper (Node.Lib.Security.Cryptography): AES-256 with an HMAC-SHA256
// tag, both keys derived from the key text. The ciphertext is Base64 of IV, encrypted bytes and tag.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Node.Lib.Security
{
    public class Cryptography
    {
        private const string DefaultKey = "DataFlow node default key";
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("Node.Lib.Security");

        public string Encrypting(string text)
        {
            return Encrypting(text, DefaultKey);
        }

        public string Encrypting(string text, string key)
        {
            return Encrypting(Encoding.UTF8.GetBytes(text), key);
        }

        public string Encrypting(byte[] data)
        {
            return Encrypting(data, DefaultKey);
        }

        public string Encrypting(byte[] data, string key)
        {
            using (Aes aes = Aes.Create())
            {
                byte[] macKey;
                aes.Key = DeriveKeys(key, out macKey);
                aes.GenerateIV();
                byte[] body;
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    body = aes.IV.Concat(encryptor.TransformFinalBlock(data, 0, data.Length)).ToArray();
                using (HMACSHA256 hmac = new HMACSHA256(macKey))
                    return Convert.ToBase64String(body.Concat(hmac.ComputeHash(body)).ToArray());
            }
        }

        public string Decrypting(string cipherText)
        {
            return Decrypting(cipherText, DefaultKey);
        }

        public string Decrypting(string cipherText, string key)
        {
            return Encoding.UTF8.GetString(DecryptingToByteArray(cipherText, key));
        }

        public byte[] DecryptingToByteArray(string cipherText)
        {
            return DecryptingToByteArray(cipherText, DefaultKey);
        }

        /// <summary>
        /// Throws when the text is not ciphertext of this helper or the key does not fit it.
        /// </summary>
        public byte[] DecryptingToByteArray(string cipherText, string key)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            if (data.Length < 16 + 16 + 32)
                throw new CryptographicException("The text is not encrypted data.");
            byte[] body = data.Take(data.Length - 32).ToArray();
            using (Aes aes = Aes.Create())
            {
                byte[] macKey;
                aes.Key = DeriveKeys(key, out macKey);
                using (HMACSHA256 hmac = new HMACSHA256(macKey))
                {
                    if (!hmac.ComputeHash(body).SequenceEqual(data.Skip(body.Length)))
                        throw new CryptographicException("The key does not fit the encrypted data.");
                }
                aes.IV = body.Take(16).ToArray();
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    return decryptor.TransformFinalBlock(body, 16, body.Length - 16);
            }
        }

        private static byte[] DeriveKeys(string key, out byte[] macKey)
        {
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(key, Salt, 10000))
            {
                byte[] keys = derive.GetBytes(64);
                macKey = keys.Skip(32).ToArray();
                return keys.Take(32).ToArray();
            }
        }
    }
}
