/*
 * Registers an attached string property named Tag that any DependencyObject, such as a grid
 * column, can carry in XAML or code, with static get and set accessors and an empty string as
 * default.
 */
using System.Windows;

namespace Puzzle.Predefine.AttachedProp
{
    public static class GridCoumngTag
    {
        public static readonly DependencyProperty TagProperty = DependencyProperty.RegisterAttached("Tag", typeof(string), typeof(GridCoumngTag), new FrameworkPropertyMetadata(""));
        public static object GetTag(DependencyObject dependencyObject)
        {
            return dependencyObject.GetValue(TagProperty);
        }

        public static void SetTag(DependencyObject dependencyObject, object value)
        {
            dependencyObject.SetValue(TagProperty, value);
        }
    }
}
