using System;
using System.Security.Cryptography;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The application's own master key (Options.ApplicationPasswordEncrypt): the key that the
    /// user unlocked for this session, with which the saved secrets of the settings are
    /// encrypted; and the salted password hashes (PBKDF2 with SHA-256) kept by the data sources.
    /// </summary>
    public static class AdvancedEncryptionManager
    {
        /// <summary>
        /// The unlocked key; null while none is.
        /// </summary>
        public static byte[] Masterkey { get; private set; }

        private const int HashIterations = 100000;

        /// <summary>
        /// A salted hash of the password: "PBKDF2-SHA256$iterations$salt$hash" (base64 parts).
        /// </summary>
        public static string HashPassword(string password)
        {
            var salt = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            return $"PBKDF2-SHA256${HashIterations}${Convert.ToBase64String(salt)}${Convert.ToBase64String(Derive(password, salt, HashIterations))}";
        }

        public static void SetMasterkey(byte[] key)
        {
            Masterkey = key;
        }

        /// <summary>
        /// Whether the password gives the hash that HashPassword made; false for any other text.
        /// </summary>
        public static bool VerifyHashedPassword(string hashedPassword, string password)
        {
            var parts = (hashedPassword ?? string.Empty).Split('$');
            if (parts.Length != 4 || parts[0] != "PBKDF2-SHA256" || !int.TryParse(parts[1], out var iterations) || iterations <= 0)
            {
                return false;
            }

            try
            {
                var expected = Convert.FromBase64String(parts[3]);
                var actual = Derive(password, Convert.FromBase64String(parts[2]), iterations);
                var difference = expected.Length ^ actual.Length;
                for (var i = 0; i < Math.Min(expected.Length, actual.Length); i++)
                {
                    difference |= expected[i] ^ actual[i];
                }

                return difference == 0;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private static byte[] Derive(string password, byte[] salt, int iterations)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password ?? string.Empty, salt, iterations, HashAlgorithmName.SHA256))
            {
                return pbkdf2.GetBytes(32);
            }
        }
    }
}
