// Stand-in for the SciChart renderer: the helper extensions the chart code calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SciChart.Core.Extensions
{
    public static class EnumerableExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> source) => !source.Any();

        public static int IndexOf<T>(this IEnumerable<T> source, T value)
        {
            int i = 0;
            foreach (var item in source)
            {
                if (EqualityComparer<T>.Default.Equals(item, value)) return i;
                i++;
            }
            return -1;
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items) collection.Add(item);
        }
    }

    public static class ComparableExtensions
    {
        /// <summary>A DateTime stored as a double holds its ticks.</summary>
        public static DateTime ToDateTime(this double ticks) => new DateTime((long)ticks);
    }
}
