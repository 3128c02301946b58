using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OptionTrader
{
    /// <summary>Scrolling of the T-board's grids.</summary>
    public static class ItemsControlExtensions
    {
        /// <summary>Scrolls the list so that the item stands in the middle of the visible rows.</summary>
        public static void ScrollToCenterOfView(this ItemsControl itemsControl, object item)
        {
            int index = itemsControl.Items.IndexOf(item);
            if (index < 0)
                return;
            DataGrid grid = itemsControl as DataGrid;
            if (grid != null)
                grid.ScrollIntoView(item);
            ScrollViewer viewer = FindScrollViewer(itemsControl);
            if (viewer == null)
                return;
            if (viewer.CanContentScroll)
            {
                // Item scrolling: offsets count rows.
                viewer.ScrollToVerticalOffset(System.Math.Max(0, index - viewer.ViewportHeight / 2 + 0.5));
                return;
            }
            FrameworkElement container = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
            if (container == null)
                return;
            Point top = container.TransformToAncestor(viewer).Transform(new Point(0, 0));
            viewer.ScrollToVerticalOffset(viewer.VerticalOffset + top.Y - (viewer.ViewportHeight - container.ActualHeight) / 2);
        }

        private static ScrollViewer FindScrollViewer(DependencyObject element)
        {
            ScrollViewer viewer = element as ScrollViewer;
            if (viewer != null)
                return viewer;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                viewer = FindScrollViewer(VisualTreeHelper.GetChild(element, i));
                if (viewer != null)
                    return viewer;
            }
            return null;
        }
    }
}
