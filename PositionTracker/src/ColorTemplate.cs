/*
 * Builds new colour collections for the picker by reading WPF's Colors class through reflection,
 * so each call returns a fresh list.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;

namespace PositionTracker
{
    /// <summary>
    /// The colour lists of the monitor's colour picker: every named WPF colour, and the short
    /// standard row.
    /// </summary>
    public static class ColorTemplate
    {
        public static ObservableCollection<ColorItem> GetAvailableColorList()
        {
            // Transparent is left out here because GetStandardColorList puts it first in its own
            // row.
            return new ObservableCollection<ColorItem>(typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.Name != "Transparent")
                .Select(p => new ColorItem((Color)p.GetValue(null, null), p.Name)));
        }

        public static ObservableCollection<ColorItem> GetStandardColorList()
        {
            var names = new[] { "Transparent", "White", "Gray", "Black", "Red", "Green", "Blue", "Yellow", "Orange", "Purple" };
            // Each name must match a public static property of Colors exactly, or GetProperty
            // returns null and the call throws.
            return new ObservableCollection<ColorItem>(names.Select(n =>
                new ColorItem((Color)typeof(Colors).GetProperty(n).GetValue(null, null), n)));
        }
    }
}
