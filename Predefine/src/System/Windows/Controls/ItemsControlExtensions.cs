using System;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows.Controls
{
    /// <summary>
    /// Scrolls a list so that one item stands in the middle of its view (the strike-price column of
    /// the T-quote chains in TQuoteOrderBox and DeltaSpiritLevel centre the at-the-money row).
    /// </summary>
    public static class ItemsControlExtensions
    {
        public static void ScrollToCenterOfView(this ItemsControl itemsControl, object item)
        {
            if (itemsControl == null || item == null || TryScrollToCenterOfView(itemsControl, item))
                return;
            // The row has no container yet (virtualised): bring it into view, then centre it once laid out.
            if (itemsControl is DataGrid dataGrid)
                dataGrid.ScrollIntoView(item);
            else if (itemsControl is ListBox listBox)
                listBox.ScrollIntoView(item);
            itemsControl.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => TryScrollToCenterOfView(itemsControl, item)));
        }

        private static bool TryScrollToCenterOfView(ItemsControl itemsControl, object item)
        {
            var container = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
            if (container == null)
                return false;
            ScrollViewer scrollViewer = null;
            for (DependencyObject d = container; d != null && scrollViewer == null; d = VisualTreeHelper.GetParent(d))
                scrollViewer = d as ScrollViewer;
            if (scrollViewer == null)
                return false;
            if (scrollViewer.CanContentScroll)
            {
                // Item-based scrolling: offsets count items.
                int index = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
                scrollViewer.ScrollToVerticalOffset(Math.Max(0, index - scrollViewer.ViewportHeight / 2 + 0.5));
            }
            else
            {
                Point top = container.TransformToAncestor(scrollViewer).Transform(new Point(0, 0));
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + top.Y + container.ActualHeight / 2 - scrollViewer.ViewportHeight / 2);
            }
            return true;
        }
    }
}
