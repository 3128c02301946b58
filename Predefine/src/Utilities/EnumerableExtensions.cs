using System;
using System.Collections.Generic;

namespace Puzzle.Predefine.Utilities
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the action for each item.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items) action(item);
        }
    }
}
