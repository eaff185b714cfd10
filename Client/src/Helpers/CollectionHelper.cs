using System;
using System.Collections.Generic;

namespace Client.Helpers
{
    /// <summary>
    /// Small helpers over collections.
    /// </summary>
    public static class CollectionHelper
    {
        /// <summary>
        /// Runs the action on each item, in order.
        /// </summary>
        public static void ForEachExecute<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }
    }
}
