// Stand-in for the PasswordManagerAccess library (LastPass, 1Password and Bitwarden clients), which
// can't be had here. It reaches no online service: each account is a vault file on this machine
// (LocalVaultFile), opened with the account's master password.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace PasswordManagerAccess.Common
{
    /// <summary>
    /// One account of a password manager as a JSON file: Folder/&lt;service&gt;/&lt;account&gt;.json
    /// (service "lastpass", "onepassword", "bitwarden"). The file keeps a salt, and each item's
    /// secret part (user name, password, notes, fields) encrypted with AES under a key derived
    /// from the master password (PBKDF2-SHA256); a check value tells a wrong master password.
    /// </summary>
    public static class LocalVaultFile
    {
        private const int Iterations = 10000;

        private static string folder;

        /// <summary>
        /// The folder of the vault files: the setting PasswordManagerAccessFolder of the program's
        /// configuration, else PasswordManagerAccess in the program's settings folder
        /// ($XDG_CONFIG_HOME/Daldevel/RemoteDesktopManager, else ~/.config/...).
        /// </summary>
        public static string Folder
        {
            get
            {
                if (!string.IsNullOrEmpty(folder))
                {
                    return folder;
                }

                var configured = System.Configuration.ConfigurationManager.AppSettings["PasswordManagerAccessFolder"];
                if (!string.IsNullOrEmpty(configured))
                {
                    return configured;
                }

                var config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
                if (string.IsNullOrEmpty(config))
                {
                    config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
                }

                return Path.Combine(config, "Daldevel", "RemoteDesktopManager", "PasswordManagerAccess");
            }

            set
            {
                folder = value;
            }
        }

        /// <summary>
        /// The path of the account's vault file.
        /// </summary>
        public static string GetPath(string service, string account)
        {
            if (string.IsNullOrEmpty(account))
            {
                throw new ArgumentException("No account name.", nameof(account));
            }

            foreach (var c in Path.GetInvalidFileNameChars())
            {
                account = account.Replace(c, '_');
            }

            return Path.Combine(Folder, service, account.ToLowerInvariant() + ".json");
        }

        /// <summary>
        /// Opens the account's vault file and decrypts its items. Throws BadCredentialsException
        /// for a missing account or a wrong master password.
        /// </summary>
        public static LocalVaultData Open(string service, string account, string password)
        {
            var path = GetPath(service, account);
            if (!File.Exists(path))
            {
                throw new BadCredentialsException("Unknown account: " + account);
            }

            return Load(path, password);
        }

        /// <summary>
        /// Reads a vault file and decrypts its items with the master password.
        /// </summary>
        public static LocalVaultData Load(string path, string password)
        {
            var data = JsonConvert.DeserializeObject<LocalVaultData>(File.ReadAllText(path));
            var key = DeriveKey(password, Convert.FromBase64String(data.Salt));
            if (Convert.ToBase64String(Check(key)) != data.Check)
            {
                throw new BadCredentialsException("Invalid master password.");
            }

            foreach (var vault in data.Vaults ?? new List<LocalVault>())
            {
                foreach (var item in vault.Items ?? new List<LocalVaultItem>())
                {
                    item.Secret = JsonConvert.DeserializeObject<LocalVaultSecret>(Decrypt(key, item.EncryptedData));
                }
            }

            return data;
        }

        /// <summary>
        /// Decrypts one item's secret part with the master password; CryptographicException when
        /// the password does not open it.
        /// </summary>
        public static LocalVaultSecret DecryptItem(LocalVaultData data, LocalVaultItem item, string password)
        {
            var key = DeriveKey(password, Convert.FromBase64String(data.Salt));
            if (Convert.ToBase64String(Check(key)) != data.Check)
            {
                throw new CryptographicException("The master password does not open this item.");
            }

            return JsonConvert.DeserializeObject<LocalVaultSecret>(Decrypt(key, item.EncryptedData));
        }

        /// <summary>
        /// Writes a vault file (a new account, or its new contents): each item's Secret is
        /// encrypted under the master password.
        /// </summary>
        public static void Save(string path, string password, IEnumerable<LocalVault> vaults)
        {
            var salt = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            var key = DeriveKey(password, salt);
            var data = new LocalVaultData { Salt = Convert.ToBase64String(salt), Check = Convert.ToBase64String(Check(key)), Vaults = new List<LocalVault>(vaults) };
            foreach (var vault in data.Vaults)
            {
                foreach (var item in vault.Items)
                {
                    item.EncryptedData = Encrypt(key, JsonConvert.SerializeObject(item.Secret ?? new LocalVaultSecret()));
                }
            }

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(data, Formatting.Indented));
        }

        private static byte[] Check(byte[] key)
        {
            using (var hmac = new HMACSHA256(key))
            {
                return hmac.ComputeHash(Encoding.UTF8.GetBytes("vault-check"));
            }
        }

        private static byte[] DeriveKey(string password, byte[] salt)
        {
            // PBKDF2 with HMAC-SHA256 (one 32-byte block), written out so that it gives the same
            // key under every runtime.
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(password ?? string.Empty)))
            {
                var block = new byte[salt.Length + 4];
                Buffer.BlockCopy(salt, 0, block, 0, salt.Length);
                block[block.Length - 1] = 1;
                var u = hmac.ComputeHash(block);
                var result = (byte[])u.Clone();
                for (var i = 1; i < Iterations; i++)
                {
                    u = hmac.ComputeHash(u);
                    for (var j = 0; j < result.Length; j++)
                    {
                        result[j] ^= u[j];
                    }
                }

                return result;
            }
        }

        private static string Decrypt(byte[] key, string encrypted)
        {
            var bytes = Convert.FromBase64String(encrypted ?? string.Empty);
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                var iv = new byte[16];
                Buffer.BlockCopy(bytes, 0, iv, 0, 16);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    var plain = decryptor.TransformFinalBlock(bytes, 16, bytes.Length - 16);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static string Encrypt(byte[] key, string text)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    var plain = Encoding.UTF8.GetBytes(text);
                    var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    var result = new byte[16 + cipher.Length];
                    Buffer.BlockCopy(aes.IV, 0, result, 0, 16);
                    Buffer.BlockCopy(cipher, 0, result, 16, cipher.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }
    }
}
