/*
 * Keeps a secret as its UTF-8 bytes XORed with a random key drawn once per process, so the plain
 * text is rebuilt only when Reveal is called.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Daldevel.Protocols
{
    /// <summary>
    /// A secret (a password, a pass phrase) kept encrypted for this process while it is held;
    /// Reveal gives it back.
    /// </summary>
    public sealed class SecretString
    {
        /// <summary>
        /// The key's 16 bytes are reused in a cycle, and each run draws a new key, so data
        /// protected in one run can't be revealed in another.
        /// </summary>
        private static readonly byte[] entropy = Guid.NewGuid().ToByteArray();
        private readonly byte[] data;

        public SecretString(string value)
        {
            var plain = Encoding.UTF8.GetBytes(value ?? string.Empty);
            this.data = Protect(plain);
            Array.Clear(plain, 0, plain.Length);
        }

        public bool IsEmpty => this.Reveal().Length == 0;

        public string Reveal()
        {
            return Encoding.UTF8.GetString(Unprotect(this.data));
        }

        private static byte[] Protect(byte[] plain)
        {
            var result = new byte[plain.Length];
            for (var i = 0; i < plain.Length; i++)
            {
                // Byte i takes key byte i mod 16; byte 17 uses key byte 1.
                result[i] = (byte)(plain[i] ^ entropy[i % entropy.Length]);
            }

            return result;
        }

        private static byte[] Unprotect(byte[] data)
        {
            // XOR applied twice gives back the input, so protecting the protected bytes restores
            // them.
            return Protect(data);
        }
    }
}
