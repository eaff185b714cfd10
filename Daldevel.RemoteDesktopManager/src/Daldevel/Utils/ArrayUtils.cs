using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Daldevel.Utils
{
    public static class ArrayUtils
    {
        /// <summary>
        /// A shared empty string array, for lists that must never be null.
        /// </summary>
        public static readonly string[] Empty = new string[0];

        /// <summary>
        /// True when the array is null or holds no element.
        /// </summary>
        public static bool IsNullOrEmpty<T>(T[] array)
        {
            return array == null || array.Length == 0;
        }

        /// <summary>
        /// True when the array is null or holds no element.
        /// </summary>
        public static bool IsEmpty<T>(this T[] array)
        {
            return array == null || array.Length == 0;
        }

        /// <summary>
        /// True when the sequence is null or holds no element.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        /// <summary>
        /// Removes every element that matches; the number removed.
        /// </summary>
        public static int Remove<T>(List<T> list, Predicate<T> match)
        {
            return list == null ? 0 : list.RemoveAll(match);
        }

        /// <summary>
        /// A sorted copy of the strings (ordinal, ignoring case); null gives an empty array.
        /// </summary>
        public static string[] SortStringArray(string[] array)
        {
            return (array ?? new string[0]).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToArray();
        }

        /// <summary>
        /// The bytes as hexadecimal digits, two per byte, in upper case; with prefix, preceded by
        /// "0x". Null gives an empty string.
        /// </summary>
        public static string ToHex(this byte[] bytes, bool prefix)
        {
            var builder = new StringBuilder(prefix ? "0x" : string.Empty);
            foreach (var b in bytes ?? new byte[0])
            {
                builder.Append(b.ToString("X2"));
            }

            return builder.ToString();
        }
    }
}
