// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop): drag an item of an ItemsControl and drop it at an
// insertion index, the drop handler deciding what happens (XAML: dd:DragDrop.IsDragSource/IsDropTarget/DropHandler).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("urn:gong-wpf-dragdrop", "GongSolutions.Wpf.DragDrop")]
[assembly: XmlnsPrefix("urn:gong-wpf-dragdrop", "dd")]

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>Where a drag started.</summary>
    public interface IDragInfo
    {
        object SourceItem { get; }

        int SourceIndex { get; }
    }

    /// <summary>A drag over or dropped on a target: what is dragged, where it would go, and what the handler allows.</summary>
    public interface IDropInfo
    {
        object Data { get; }

        IDragInfo DragInfo { get; }

        int InsertIndex { get; }

        DragDropEffects Effects { get; set; }

        /// <summary>The adorner type shown over the target (see DropTargetAdorners), or null for none.</summary>
        Type DropTargetAdorner { get; set; }
    }

    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }

    /// <summary>The adorners a drop handler can ask for.</summary>
    public static class DropTargetAdorners
    {
        /// <summary>
        /// Only the insertion adorner is offered in this stub; gong-wpf-dragdrop also has a
        /// highlight adorner.
        /// </summary>
        public static Type Insert => typeof(DropTargetInsertionAdorner);
    }

    /// <summary>Draws a line where a dropped item would be inserted.</summary>
    public class DropTargetInsertionAdorner : Adorner
    {
        private readonly double _y;

        public DropTargetInsertionAdorner(UIElement adornedElement, double y) : base(adornedElement)
        {
            _y = y;
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawLine(new Pen(SystemColors.HighlightBrush, 2), new Point(0, _y), new Point(AdornedElement.RenderSize.Width, _y));
        }
    }

    internal sealed class DragInfo : IDragInfo
    {
        public DragInfo(object sourceItem, int sourceIndex, Point start)
        {
            SourceItem = sourceItem;
            SourceIndex = sourceIndex;
            Start = start;
        }

        public object SourceItem { get; }

        public int SourceIndex { get; }

        public Point Start { get; }
    }

    internal sealed class DropInfo : IDropInfo
    {
        public DropInfo(DragInfo dragInfo, int insertIndex)
        {
            DragInfo = dragInfo;
            Data = dragInfo.SourceItem;
            InsertIndex = insertIndex;
            Effects = DragDropEffects.None;
        }

        public object Data { get; }

        public IDragInfo DragInfo { get; }

        public int InsertIndex { get; }

        public DragDropEffects Effects { get; set; }

        public Type DropTargetAdorner { get; set; }
    }

    /// <summary>Attached properties that make an ItemsControl a drag source and a drop target.</summary>
    public static class DragDrop
    {
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop), new PropertyMetadata(null));

        private static DragInfo _pending;
        private static DragInfo _dragging;
        private static Adorner _adorner;

        public static bool GetIsDragSource(UIElement target) => (bool)target.GetValue(IsDragSourceProperty);

        public static void SetIsDragSource(UIElement target, bool value) => target.SetValue(IsDragSourceProperty, value);

        public static bool GetIsDropTarget(UIElement target) => (bool)target.GetValue(IsDropTargetProperty);

        public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);

        public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);

        public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= OnSourceMouseDown;
            element.PreviewMouseMove -= OnSourceMouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += OnSourceMouseDown;
                element.PreviewMouseMove += OnSourceMouseMove;
            }
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.AllowDrop = (bool)e.NewValue;
            element.PreviewDragOver -= OnTargetDragOver;
            element.PreviewDragLeave -= OnTargetDragLeave;
            element.PreviewDrop -= OnTargetDrop;
            if ((bool)e.NewValue)
            {
                element.PreviewDragOver += OnTargetDragOver;
                element.PreviewDragLeave += OnTargetDragLeave;
                element.PreviewDrop += OnTargetDrop;
            }
        }

        private static void OnSourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            _pending = null;
            var itemsControl = sender as ItemsControl;
            var container = ContainerAt(itemsControl, e.OriginalSource as DependencyObject);
            if (container == null) return;
            int index = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
            _pending = new DragInfo(itemsControl.ItemContainerGenerator.ItemFromContainer(container), index, e.GetPosition(itemsControl));
        }

        private static void OnSourceMouseMove(object sender, MouseEventArgs e)
        {
            var itemsControl = (ItemsControl)sender;
            if (_pending == null || e.LeftButton != MouseButtonState.Pressed) return;
            Vector moved = e.GetPosition(itemsControl) - _pending.Start;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            _dragging = _pending;
            _pending = null;
            try
            {
                System.Windows.DragDrop.DoDragDrop(itemsControl, new DataObject(typeof(DragInfo), _dragging), DragDropEffects.Copy | DragDropEffects.Move);
            }
            finally
            {
                _dragging = null;
                RemoveAdorner();
            }
        }

        private static void OnTargetDragOver(object sender, DragEventArgs e)
        {
            var itemsControl = (ItemsControl)sender;
            var dropInfo = DropInfoAt(itemsControl, e, out double lineY);
            e.Effects = DragDropEffects.None;
            RemoveAdorner();
            if (dropInfo != null)
            {
                // With no DropHandler set, the drop is refused here, unlike gong-wpf-dragdrop,
                // which falls back to its default handler and moves or copies the item between the
                // item sources.
                GetDropHandler(itemsControl)?.DragOver(dropInfo);
                e.Effects = dropInfo.Effects;
                if (dropInfo.Effects != DragDropEffects.None && dropInfo.DropTargetAdorner == typeof(DropTargetInsertionAdorner))
                {
                    _adorner = new DropTargetInsertionAdorner(itemsControl, lineY);
                    AdornerLayer.GetAdornerLayer(itemsControl)?.Add(_adorner);
                }
            }
            e.Handled = true;
        }

        private static void OnTargetDragLeave(object sender, DragEventArgs e) => RemoveAdorner();

        private static void OnTargetDrop(object sender, DragEventArgs e)
        {
            var itemsControl = (ItemsControl)sender;
            RemoveAdorner();
            var dropInfo = DropInfoAt(itemsControl, e, out _);
            // A missing handler means nothing is dropped in this stub, where the library's default
            // handler would insert the item.
            var handler = GetDropHandler(itemsControl);
            if (dropInfo != null && handler != null)
            {
                handler.DragOver(dropInfo);
                if (dropInfo.Effects != DragDropEffects.None) handler.Drop(dropInfo);
                e.Effects = dropInfo.Effects;
            }
            e.Handled = true;
        }

        /// <summary>The drop at the mouse: before the item under it when over its upper half, else after it.</summary>
        private static DropInfo DropInfoAt(ItemsControl itemsControl, DragEventArgs e, out double lineY)
        {
            lineY = 0;
            // Data from a drag not started by this class is ignored in this stub, unlike the
            // library, which hands such data to the drop handler.
            if (!(e.Data.GetData(typeof(DragInfo)) is DragInfo dragInfo)) return null;
            int insertIndex = itemsControl.Items.Count;
            var container = ContainerAt(itemsControl, e.OriginalSource as DependencyObject);
            if (container != null)
            {
                insertIndex = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
                bool after = e.GetPosition(container).Y > container.RenderSize.Height / 2;
                if (after) insertIndex++;
                lineY = container.TranslatePoint(new Point(0, after ? container.RenderSize.Height : 0), itemsControl).Y;
            }
            else if (itemsControl.Items.Count > 0
                && itemsControl.ItemContainerGenerator.ContainerFromIndex(itemsControl.Items.Count - 1) is FrameworkElement last)
            {
                lineY = last.TranslatePoint(new Point(0, last.RenderSize.Height), itemsControl).Y;
            }
            return new DropInfo(dragInfo, insertIndex);
        }

        private static FrameworkElement ContainerAt(ItemsControl itemsControl, DependencyObject element)
        {
            if (itemsControl == null) return null;
            while (element != null && element != itemsControl)
            {
                if (element is FrameworkElement fe && itemsControl.ItemContainerGenerator.IndexFromContainer(fe) >= 0) return fe;
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return null;
        }

        private static void RemoveAdorner()
        {
            if (_adorner == null) return;
            AdornerLayer.GetAdornerLayer(_adorner.AdornedElement)?.Remove(_adorner);
            _adorner = null;
        }
    }
}
