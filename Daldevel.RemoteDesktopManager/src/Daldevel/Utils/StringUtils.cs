using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Daldevel.Utils
{
    public static class StringUtils
    {
        private static readonly SecureString emptySecureString = CreateEmptySecureString();

        /// <summary>
        /// One shared, read-only empty secure string.
        /// </summary>
        public static SecureString EmptySecureString => emptySecureString;

        /// <summary>
        /// Compares ignoring case; two null values are equal.
        /// </summary>
        public static bool AreCaseInsensitiveEquals(string first, string second)
        {
            return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The text wrapped in quotes (double quotes, or single ones when asked), as a command line
        /// argument; text already wrapped in them is returned as is, and null or empty text too.
        /// </summary>
        /// <summary>
        /// The texts joined with the separator between them; empty for a null array.
        /// </summary>
        public static string Concat(string[] values, string separator)
        {
            return values == null ? string.Empty : string.Join(separator, values);
        }

        /// <summary>
        /// The text in double quotes (see EnsureQuote).
        /// </summary>
        public static string QuoteString(string text)
        {
            return EnsureQuote(text, false);
        }

        public static string EnsureQuote(string text, bool singleQuote)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var quote = singleQuote ? '\'' : '"';
            if (text.Length >= 2 && text[0] == quote && text[text.Length - 1] == quote)
            {
                return text;
            }

            return quote + text + quote;
        }

        /// <summary>
        /// The text ending with the given suffix, added when missing. Null becomes the suffix.
        /// </summary>
        public static string EnsureTraillingString(string text, string suffix)
        {
            text = text ?? string.Empty;
            return text.EndsWith(suffix, StringComparison.Ordinal) ? text : text + suffix;
        }

        /// <summary>
        /// The plain text of a secure string; null gives an empty string.
        /// </summary>
        public static string FromSecureString(this SecureString value)
        {
            if (value == null || value.Length == 0)
            {
                return string.Empty;
            }

            var pointer = IntPtr.Zero;
            try
            {
                pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                if (pointer != IntPtr.Zero)
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(pointer);
                }
            }
        }

        /// <summary>
        /// A 32-bit hash of the text that stays the same from one run and one machine to another
        /// (FNV-1a over the UTF-16 code units), unlike string.GetHashCode.
        /// </summary>
        public static int GetHashCode32(string text)
        {
            unchecked
            {
                var hash = (int)2166136261;
                foreach (var c in text ?? string.Empty)
                {
                    hash = (hash ^ c) * 16777619;
                }

                return hash;
            }
        }

        public static bool IsGuid(this string value)
        {
            return Guid.TryParse(value, out _);
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrEmpty(this SecureString value)
        {
            return value == null || value.Length == 0;
        }

        public static string NullToEmpty(this string value)
        {
            return value ?? string.Empty;
        }

        /// <summary>
        /// The text with each line break (CR LF, LF or CR) written as an HTML line break
        /// ("&lt;br/&gt;"), for a message shown on a web page; empty for null.
        /// </summary>
        public static string ReplaceEnterForWeb(string text)
        {
            return string.IsNullOrEmpty(text) ? string.Empty : text.Replace("\r\n", "<br/>").Replace("\n", "<br/>").Replace("\r", "<br/>");
        }

        /// <summary>
        /// The words of the text (separated by spaces, underscores or hyphens) joined, each with
        /// a capital first letter and the rest in lower case: "google_authenticator" gives
        /// "GoogleAuthenticator". Null stays null.
        /// </summary>
        public static string ToPascalCase(string text)
        {
            if (text == null)
            {
                return null;
            }

            var builder = new StringBuilder(text.Length);
            foreach (var word in text.Split(new[] { ' ', '_', '-' }, StringSplitOptions.RemoveEmptyEntries))
            {
                builder.Append(char.ToUpperInvariant(word[0]));
                builder.Append(word.Substring(1).ToLowerInvariant());
            }

            return builder.ToString();
        }

        /// <summary>
        /// Replaces the first occurrence of search only; the text is returned unchanged when it
        /// does not hold it.
        /// </summary>
        public static string ReplaceFirst(string text, string search, string replace)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(search))
            {
                return text;
            }

            var index = text.IndexOf(search, StringComparison.Ordinal);
            return index < 0 ? text : text.Substring(0, index) + replace + text.Substring(index + search.Length);
        }

        /// <summary>
        /// The text before the first marker (the marker itself kept unless removeMarker); the
        /// whole text when it has no marker. E.g. "user@server" with "@" gives "user".
        /// </summary>
        public static string TrimAfter(string text, string marker, bool removeMarker)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(marker))
            {
                return text;
            }

            var index = text.IndexOf(marker, StringComparison.Ordinal);
            if (index < 0)
            {
                return text;
            }

            return text.Substring(0, removeMarker ? index : index + marker.Length);
        }

        /// <summary>
        /// The value as a Guid: a Guid as it is, text parsed; anything else, or text that is not
        /// a Guid, gives Guid.Empty.
        /// </summary>
        public static Guid ToGuid(this object value)
        {
            if (value is Guid guid)
            {
                return guid;
            }

            if (value == null || value is DBNull)
            {
                return Guid.Empty;
            }

            return Guid.TryParse(value.ToString(), out var result) ? result : Guid.Empty;
        }

        /// <summary>
        /// The text as a value for a text column: null gives DBNull.
        /// </summary>
        public static object ToDBString(this string value)
        {
            return value == null ? (object)DBNull.Value : value;
        }

        /// <summary>
        /// A read-only secure copy of the text; null gives an empty one.
        /// </summary>
        public static SecureString ToSecureString(this string value)
        {
            var secure = new SecureString();
            foreach (var c in value ?? string.Empty)
            {
                secure.AppendChar(c);
            }

            secure.MakeReadOnly();
            return secure;
        }

        /// <summary>
        /// The text ending with a path separator: a backslash is added unless it already ends
        /// with a backslash or a slash. Null or empty text is returned unchanged.
        /// </summary>
        public static string EnsureTraillingSlash(string text)
        {
            if (string.IsNullOrEmpty(text) || text.EndsWith("\\") || text.EndsWith("/"))
            {
                return text;
            }

            return text + "\\";
        }

        /// <summary>
        /// The text without the dots that end it ("Open..." gives "Open").
        /// </summary>
        public static string TrimDots(string text)
        {
            return text?.TrimEnd('.', '…');
        }

        /// <summary>
        /// The text with its characters in the reverse order; null stays null.
        /// </summary>
        public static string Reverse(string text)
        {
            if (text == null)
            {
                return null;
            }

            var characters = text.ToCharArray();
            System.Array.Reverse(characters);
            return new string(characters);
        }

        /// <summary>
        /// The text in UTF-8; empty for null.
        /// </summary>
        public static byte[] ToBytes(string text)
        {
            return System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty);
        }

        private static SecureString CreateEmptySecureString()
        {
            var secure = new SecureString();
            secure.MakeReadOnly();
            return secure;
        }

        /// <summary>
        /// The text with the characters XML reserves (&amp; &lt; &gt; " ') written as entities;
        /// empty for null.
        /// </summary>
        public static string XmlEncode(this string text)
        {
            return string.IsNullOrEmpty(text) ? string.Empty : System.Security.SecurityElement.Escape(text);
        }
    }
}
