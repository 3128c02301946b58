using System.Windows;
using System.Windows.Media;

namespace ExerciseStatus.Views
{
    /// <summary>
    /// The class containing the extended method GetParentObject.
    /// </summary>
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// A DependencyObject extended method that returns the parent DependencyObject.
        /// </summary>
        /// <param name="child">The child element.</param>
        /// <returns>The parent element.</returns>
        public static DependencyObject GetParentObject(this DependencyObject child)
        {
            // Null in gives null out, so callers can walk upward until null.
            if (child == null) return null;
            // Handle content elements separately
            if (child is ContentElement contentElement)
            {
                // Content elements are not Visuals, so VisualTreeHelper cannot be used on them;
                // the content parent is tried first, then the logical parent.
                DependencyObject parent = ContentOperations.GetParent(contentElement);
                if (parent != null)
                    return parent;
                FrameworkContentElement fce = contentElement as FrameworkContentElement;
                return fce?.Parent;
            }
            // Also try searching for parent in framework elements (such as DockPanel, etc)
            if (child is FrameworkElement frameworkElement)
            {
                // The logical parent is preferred; the visual parent is the fallback when there is
                // none.
                DependencyObject parent = frameworkElement.Parent;
                if (parent != null) return parent;
            }
            // If it's not a ContentElement, rely on VisualTreeHelper
            return VisualTreeHelper.GetParent(child);
        }
    }
}
