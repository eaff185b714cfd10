/*
 * Converts between bytes and Base64 text, turning empty input into an empty result instead of an
 * error.
 */
using System;

namespace Daldevel.Utils
{
    public static class Base64Extensions
    {
        public static byte[] DecodeBase64(this string text)
        {
            // Text that is not valid Base64 still throws.
            return string.IsNullOrEmpty(text) ? new byte[0] : Convert.FromBase64String(text);
        }

        public static string EncodeBase64(this byte[] data)
        {
            return data == null ? string.Empty : Convert.ToBase64String(data);
        }
    }
}
