using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Daldevel.Cryptography
{
    /// <summary>
    /// Encryption with a key (a master key of the options): AES-256-CBC with a random IV and an
    /// HMAC-SHA256 over version, IV and cipher text, the encryption and HMAC keys derived from
    /// the key by SHA-256. The result is: version byte, IV (16), cipher text, HMAC (32).
    /// </summary>
    public static class Managed
    {
        public static string DecryptWithKeyAsUtf8String(string base64, byte[] key)
        {
            return Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(base64), key));
        }

        public static string EncryptWithKeyAsBase64String(string text, byte[] key, CipherVersion version)
        {
            return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(text ?? string.Empty), key, version));
        }

        public static byte[] Decrypt(byte[] data, byte[] key)
        {
            if (data == null || data.Length < 1 + 16 + 32 || data[0] != (byte)CipherVersion.AesCbcHmac)
            {
                throw new CryptographicException("The data is not encrypted with a known cipher.");
            }

            DeriveKeys(key, out var encryptionKey, out var macKey);
            var body = data.Take(data.Length - 32).ToArray();
            using (var hmac = new HMACSHA256(macKey))
            {
                var mac = hmac.ComputeHash(body);
                if (!mac.SequenceEqual(data.Skip(data.Length - 32)))
                {
                    throw new CryptographicException("The key does not open the data.");
                }
            }

            using (var aes = Aes.Create())
            {
                aes.Key = encryptionKey;
                aes.IV = body.Skip(1).Take(16).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(body, 17, body.Length - 17);
                }
            }
        }

        public static byte[] Encrypt(byte[] data, byte[] key, CipherVersion version)
        {
            DeriveKeys(key, out var encryptionKey, out var macKey);
            using (var aes = Aes.Create())
            using (var output = new MemoryStream())
            {
                aes.Key = encryptionKey;
                aes.GenerateIV();
                output.WriteByte((byte)CipherVersion.AesCbcHmac);
                output.Write(aes.IV, 0, aes.IV.Length);
                using (var encryptor = aes.CreateEncryptor())
                {
                    var cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
                    output.Write(cipher, 0, cipher.Length);
                }

                using (var hmac = new HMACSHA256(macKey))
                {
                    var mac = hmac.ComputeHash(output.ToArray());
                    output.Write(mac, 0, mac.Length);
                }

                return output.ToArray();
            }
        }

        private static void DeriveKeys(byte[] key, out byte[] encryptionKey, out byte[] macKey)
        {
            if (key == null || key.Length == 0)
            {
                throw new CryptographicException("No key is given.");
            }

            using (var sha = SHA256.Create())
            {
                encryptionKey = sha.ComputeHash(key.Concat(new byte[] { 1 }).ToArray());
                macKey = sha.ComputeHash(key.Concat(new byte[] { 2 }).ToArray());
            }
        }
    }
}
