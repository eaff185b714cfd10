using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Encryption of the secrets kept in settings files (the SafeXxx members): AES with a key
    /// derived from a pass phrase.
    /// </summary>
    public static class EncryptionManager
    {
        private const int Iterations = 1000;

        private static readonly byte[] BasicSalt = Encoding.UTF8.GetBytes("Daldevel.Basic.Salt");

        /// <summary>
        /// The text encrypted with the pass phrase, as base 64 (a fresh IV first, then the
        /// cipher text); null or empty text is returned unchanged.
        /// </summary>
        public static string EncryptBasic(string plainText, string passPhrase)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return plainText;
            }

            using (var aes = CreateAes(passPhrase))
            {
                aes.GenerateIV();
                using (var stream = new MemoryStream())
                {
                    stream.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var data = Encoding.UTF8.GetBytes(plainText);
                        crypto.Write(data, 0, data.Length);
                    }

                    return Convert.ToBase64String(stream.ToArray());
                }
            }
        }

        /// <summary>
        /// The text that EncryptBasic encrypted with the same pass phrase; empty when the cipher
        /// text is empty or cannot be decrypted with it (the failure is logged).
        /// </summary>
        public static string DecryptBasic(string cipherText, string passPhrase)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return string.Empty;
            }

            try
            {
                var data = Convert.FromBase64String(cipherText);
                using (var aes = CreateAes(passPhrase))
                {
                    var iv = new byte[aes.BlockSize / 8];
                    if (data.Length <= iv.Length)
                    {
                        return string.Empty;
                    }

                    Array.Copy(data, iv, iv.Length);
                    aes.IV = iv;
                    using (var decryptor = aes.CreateDecryptor())
                    {
                        var plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                        return Encoding.UTF8.GetString(plain);
                    }
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                LogManager.LogSilentError(ex, true);
                return string.Empty;
            }
        }

        public static string CalculateMD5(byte[] data)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(data ?? new byte[0]);
                var builder = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    builder.Append(b.ToString("x2"));
                }

                return builder.ToString();
            }
        }

        public static string CalculateMD5(string value)
        {
            return CalculateMD5(Encoding.UTF8.GetBytes(value ?? string.Empty));
        }

        /// <summary>
        /// The salted hash of a password (see EncryptionUtils.HashPassword).
        /// </summary>
        public static string HashPassword(string password, string salt, string hashAlgorithmName)
        {
            return Daldevel.Utils.EncryptionUtils.HashPassword(password, salt, hashAlgorithmName);
        }

        /// <summary>
        /// A one-way hash of the text (SHA-256, as base 64).
        /// </summary>
        public static string CreateHash(string value)
        {
            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty)));
            }
        }

        /// <summary>
        /// The bytes that EncryptBasic(byte[]) encrypted with the same pass phrase; throws
        /// CryptographicException when the pass phrase is another.
        /// </summary>
        public static byte[] DecryptBasic(byte[] data, string passPhrase)
        {
            using (var aes = CreateAes(passPhrase))
            {
                return Decrypt(aes, data);
            }
        }

        /// <summary>
        /// The text that EncryptWithSalt encrypted with the same pass phrase and salt; throws
        /// CryptographicException when either is another.
        /// </summary>
        public static string DecryptWithSalt(string cipherText, string passPhrase, string saltValue)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return string.Empty;
            }

            return Encoding.UTF8.GetString(DecryptWithSalt(Convert.FromBase64String(cipherText), passPhrase, saltValue));
        }

        public static byte[] DecryptWithSalt(byte[] cipherText, string passPhrase, string saltValue)
        {
            using (var aes = CreateAes(passPhrase, saltValue))
            {
                return Decrypt(aes, cipherText);
            }
        }

        /// <summary>
        /// The bytes encrypted with the pass phrase (a fresh IV first, then the cipher text).
        /// </summary>
        public static byte[] EncryptBasic(byte[] data, string passPhrase)
        {
            using (var aes = CreateAes(passPhrase))
            {
                return Encrypt(aes, data);
            }
        }

        /// <summary>
        /// A new stream holding the encrypted content of the stream, read from its position.
        /// </summary>
        public static Stream EncryptBasic(Stream plainText, string passPhrase)
        {
            using (var buffer = new MemoryStream())
            {
                plainText.CopyTo(buffer);
                return new MemoryStream(EncryptBasic(buffer.ToArray(), passPhrase));
            }
        }

        /// <summary>
        /// The text encrypted with the pass phrase and the caller's salt, as base 64.
        /// </summary>
        public static string EncryptWithSalt(string plainText, string passPhrase, string saltValue)
        {
            return Convert.ToBase64String(EncryptWithSalt(Encoding.UTF8.GetBytes(plainText ?? string.Empty), passPhrase, saltValue));
        }

        public static byte[] EncryptWithSalt(byte[] plainText, string passPhrase, string saltValue)
        {
            using (var aes = CreateAes(passPhrase, saltValue))
            {
                return Encrypt(aes, plainText);
            }
        }

        /// <summary>
        /// A new random 256-bit key.
        /// </summary>
        public static byte[] GenerateKey()
        {
            var key = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(key);
            }

            return key;
        }

        /// <summary>
        /// Reads an object from an XML file written encrypted (EncryptBasic) with the machine's
        /// name, or the given one, as pass phrase; a missing file gives a new object when asked,
        /// else the default of T.
        /// </summary>
        public static T LoadObjectFromEncryptedFile<T>(string fileName, bool createAnInstanceIfNotExists, string machineName = null)
        {
            if (!File.Exists(fileName))
            {
                return createAnInstanceIfNotExists ? Activator.CreateInstance<T>() : default(T);
            }

            var xml = Encoding.UTF8.GetString(DecryptBasic(File.ReadAllBytes(fileName), machineName ?? Environment.MachineName));
            return SerializationManager.LoadObjectFromString<T>(xml);
        }

        private static Aes CreateAes(string passPhrase, string saltValue)
        {
            var salt = Encoding.UTF8.GetBytes(saltValue ?? string.Empty);
            if (salt.Length < 8)
            {
                Array.Resize(ref salt, 8);
            }

            var aes = Aes.Create();
            using (var derive = new Rfc2898DeriveBytes(passPhrase ?? string.Empty, salt, Iterations))
            {
                aes.Key = derive.GetBytes(32);
            }

            return aes;
        }

        private static byte[] Decrypt(Aes aes, byte[] data)
        {
            var iv = new byte[aes.BlockSize / 8];
            if (data == null || data.Length <= iv.Length)
            {
                throw new CryptographicException("The data is not encrypted.");
            }

            Array.Copy(data, iv, iv.Length);
            aes.IV = iv;
            using (var decryptor = aes.CreateDecryptor())
            {
                return decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
            }
        }

        private static byte[] Encrypt(Aes aes, byte[] data)
        {
            aes.GenerateIV();
            using (var encryptor = aes.CreateEncryptor())
            {
                var cipher = encryptor.TransformFinalBlock(data ?? new byte[0], 0, (data ?? new byte[0]).Length);
                var result = new byte[aes.IV.Length + cipher.Length];
                Array.Copy(aes.IV, result, aes.IV.Length);
                Array.Copy(cipher, 0, result, aes.IV.Length, cipher.Length);
                return result;
            }
        }

        private static Aes CreateAes(string passPhrase)
        {
            var aes = Aes.Create();
            using (var derive = new Rfc2898DeriveBytes(passPhrase ?? string.Empty, BasicSalt, Iterations))
            {
                aes.Key = derive.GetBytes(32);
            }

            return aes;
        }
    }
}
