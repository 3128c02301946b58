using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Puzzle.Predefine.Interfaces;

namespace Predefine.Utilities
{
    /// <summary>
    /// Small helpers the widgets share: reading numbers from bound values, running code under a
    /// reader/writer lock and finding the channel a widget belongs to.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// The value as a decimal: a decimal or other number as is, text parsed (current culture,
        /// then invariant), anything else 0.
        /// </summary>
        public static decimal ToDecimal(this object value)
        {
            if (value == null) return 0m;
            if (value is decimal d) return d;
            if (value is IConvertible && !(value is string))
            {
                try { return Convert.ToDecimal(value, CultureInfo.InvariantCulture); }
                catch (Exception) { return 0m; }
            }
            decimal result;
            string text = value.ToString();
            if (decimal.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out result)) return result;
            if (decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out result)) return result;
            return 0m;
        }

        /// <summary>
        /// A new list with the same items.
        /// </summary>
        public static List<T> GetClone<T>(this IEnumerable<T> items)
        {
            return new List<T>(items);
        }

        public static void ReadThreadSafe(this ReaderWriterLockSlim rwLock, Action action)
        {
            rwLock.EnterReadLock();
            try { action(); }
            finally { rwLock.ExitReadLock(); }
        }

        public static void UpgradeableReadThreadSafe(this ReaderWriterLockSlim rwLock, Action action)
        {
            rwLock.EnterUpgradeableReadLock();
            try { action(); }
            finally { rwLock.ExitUpgradeableReadLock(); }
        }

        public static void WriteThreadSafe(this ReaderWriterLockSlim rwLock, Action action)
        {
            rwLock.EnterWriteLock();
            try { action(); }
            finally { rwLock.ExitWriteLock(); }
        }

        /// <summary>
        /// The channel of the MDI window (or other channel owner) the element sits in; a new
        /// channel when it sits in none.
        /// </summary>
        public static Guid TryGetChannel(this DependencyObject element)
        {
            DependencyObject current = element == null ? null : Parent(element);
            while (current != null)
            {
                if (current is IMdiWindow mdiWindow) return mdiWindow.GetCurrentContentChannel();
                if (current is IChannelObject owner) return owner.GetChannelId();
                current = Parent(current);
            }
            return Guid.NewGuid();
        }

        private static DependencyObject Parent(DependencyObject child)
        {
            if (child is FrameworkElement fe && fe.Parent != null) return fe.Parent;
            return child is Visual ? VisualTreeHelper.GetParent(child) : null;
        }
    }
}
