/*
 * Finds one step up from a WPF element: content elements use the content tree and then their
 * logical parent, framework elements use their logical parent, and anything else falls back to the
 * visual tree.
 */
using System.Windows;
using System.Windows.Media;

namespace StrategyMonitor.Views
{
    public static class ParentObjectExtensions
    {
        public static DependencyObject GetParentObject(this DependencyObject child)
        {
			if (child == null)
			{
				return null;
			}

			if (child is ContentElement contentElement)
			{
				DependencyObject parent = ContentOperations.GetParent(contentElement);

				if (parent != null)
				{
					return parent;
				}

				// Content elements end here, even with a null result, because VisualTreeHelper
				// accepts only visuals.
				return (contentElement as FrameworkContentElement)?.Parent;
			}

			if (child is FrameworkElement frameworkElement)
			{
				DependencyObject parent = frameworkElement.Parent;

				if (parent != null)
				{
					return parent;
				}
			}

			return VisualTreeHelper.GetParent(child);
        }
    }
}
