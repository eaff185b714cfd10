using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Daldevel.Utils
{
    /// <summary>
    /// Encryption of texts.
    /// </summary>
    public static class EncryptionUtils
    {
        private const string SaltedPrefix = "Salted__";

        /// <summary>
        /// A new random salt for HashPassword: 16 bytes, in base 64.
        /// </summary>
        public static string GenerateSalt()
        {
            var salt = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            return Convert.ToBase64String(salt);
        }

        /// <summary>
        /// The salted hash of a password, in base 64: the hash algorithm named (e.g. "SHA1",
        /// "MD5") over the salt's bytes followed by the password in UTF-16.
        /// </summary>
        public static string HashPassword(string password, string salt, string hashAlgorithmName)
        {
            var saltBytes = string.IsNullOrEmpty(salt) ? new byte[0] : Convert.FromBase64String(salt);
            var passwordBytes = Encoding.Unicode.GetBytes(password ?? string.Empty);
            var data = new byte[saltBytes.Length + passwordBytes.Length];
            Buffer.BlockCopy(saltBytes, 0, data, 0, saltBytes.Length);
            Buffer.BlockCopy(passwordBytes, 0, data, saltBytes.Length, passwordBytes.Length);
            using (var algorithm = HashAlgorithm.Create(string.IsNullOrEmpty(hashAlgorithmName) ? "SHA1" : hashAlgorithmName))
            {
                return Convert.ToBase64String(algorithm.ComputeHash(data));
            }
        }

        /// <summary>
        /// Encrypts the text with the password the way OpenSSL's "enc -aes-256-cbc -md md5 -a"
        /// does (the format that exported pages decrypt in the browser): "Salted__", 8 random
        /// bytes of salt, then the AES-256-CBC cipher text; key and IV come from the password and
        /// the salt by MD5 (EVP_BytesToKey, one round). The result is in base 64.
        /// </summary>
        public static string GibberishAesEncrypt(string plainText, string password)
        {
            byte[] salt = new byte[8];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            DeriveKeyAndIV(Encoding.UTF8.GetBytes(password ?? string.Empty), salt, out byte[] key, out byte[] iv);

            byte[] cipher;
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.KeySize = 256;
                aes.Key = key;
                aes.IV = iv;
                using (var encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
                    cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                }
            }

            byte[] result = Encoding.ASCII.GetBytes(SaltedPrefix).Concat(salt).Concat(cipher).ToArray();
            return Convert.ToBase64String(result);
        }

        /// <summary>
        /// OpenSSL's EVP_BytesToKey with MD5 and one round: D1 = MD5(password + salt),
        /// Dn = MD5(Dn-1 + password + salt), until 32 bytes of key and 16 of IV are there.
        /// </summary>
        private static void DeriveKeyAndIV(byte[] password, byte[] salt, out byte[] key, out byte[] iv)
        {
            byte[] derived = new byte[48];
            byte[] previous = new byte[0];
            int length = 0;
            using (var md5 = MD5.Create())
            {
                while (length < derived.Length)
                {
                    previous = md5.ComputeHash(previous.Concat(password).Concat(salt).ToArray());
                    int count = Math.Min(previous.Length, derived.Length - length);
                    Array.Copy(previous, 0, derived, length, count);
                    length += count;
                }
            }

            key = derived.Take(32).ToArray();
            iv = derived.Skip(32).Take(16).ToArray();
        }

        /// <summary>
        /// Encrypts the text with the key (AES-256-CBC, key from the key text by SHA-256, a random
        /// IV written first); base 64. Null or empty text gives an empty result.
        /// </summary>
        public static string Encrypt(string plainText, string key)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return string.Empty;
            }

            using (var sha = SHA256.Create())
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? string.Empty));
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    var data = Encoding.UTF8.GetBytes(plainText);
                    var cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
                    return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
                }
            }
        }
    }
}
