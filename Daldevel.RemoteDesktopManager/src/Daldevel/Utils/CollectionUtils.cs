/*
 * Adds small extension helpers for sequences and single items.
 */
using System;
using System.Collections.Generic;

namespace Daldevel.Utils
{
    public static class CollectionUtils
    {
        /// <summary>
        /// Runs the action on each item in enumeration order. A null sequence throws when the
        /// foreach begins.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        /// <summary>
        /// An array that holds just the item.
        /// </summary>
        public static T[] ToSingleArray<T>(this T item)
        {
            return new[] { item };
        }
    }
}
