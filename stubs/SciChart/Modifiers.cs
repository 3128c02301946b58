// Stand-in for the SciChart renderer: chart modifiers (mouse behaviours), which store their settings and draw nothing.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Utility;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core.Utility.Mouse;

namespace SciChart.Charting
{
    public enum ActionType { Pan, Zoom }
    public enum XyDirection { XYDirection, XDirection }
}

namespace SciChart.Charting.Utility
{
    public class SciChartRenderedMessage : EventArgs { }
}

namespace SciChart.Charting.Common.Helpers
{
    /// <summary>A command that runs the given action with the command parameter.</summary>
    public class ActionCommand<T> : ICommand
    {
        readonly Action<T> execute;
        public ActionCommand(Action<T> execute) { this.execute = execute; }
        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => execute((T)parameter);
    }
}

namespace SciChart.Charting.ChartModifiers
{
    public enum CursorSnappingMode { NearestIndex, SnapToData }
    public enum ShowTooltipOptions { All, Custom }

    public class AnnotationCreationMVVMArgs : EventArgs
    {
        public AnnotationCreationMVVMArgs(IAnnotationViewModel newAnnotationViewModel) { NewAnnotationViewModel = newAnnotationViewModel; }
        public IAnnotationViewModel NewAnnotationViewModel { get; }
    }

    /// <summary>Base of the mouse behaviours; it reaches the axes and the modifier canvas through its ParentSurface.</summary>
    public abstract class ChartModifierBase : FrameworkElement
    {
        public ISciChartSurface ParentSurface { get; set; }
        public IAxis XAxis => ParentSurface?.XAxes.FirstOrDefault();
        public IAxis YAxis => ParentSurface?.YAxes.FirstOrDefault();
        public AxisCollection YAxes => ParentSurface?.YAxes ?? new AxisCollection();
        public UIElement RootGrid => ParentSurface as UIElement;
        public Canvas ModifierSurface => ParentSurface?.ModifierSurface;
        public bool ReceiveHandledEvents { get; set; }
        public virtual void OnParentSurfaceRendered(SciChartRenderedMessage e) { }
        public virtual void OnModifierMouseDown(ModifierMouseArgs e) { }
        public virtual void OnModifierMouseMove(ModifierMouseArgs e) { }
        public virtual void OnModifierMouseUp(ModifierMouseArgs e) { }
        public virtual void OnModifierMouseWheel(ModifierMouseArgs e) { }
        public virtual void OnModifierDoubleClick(ModifierMouseArgs e) { }
    }

    /// <summary>
    /// Turning the wheel changes no axis range here. SciChart's modifier zooms or pans the visible
    /// ranges; this one only keeps ActionType and XyDirection.
    /// </summary>
    public class MouseWheelZoomModifier : ChartModifierBase
    {
        public ActionType ActionType { get; set; }
        public XyDirection XyDirection { get; set; }
    }

    public class CursorModifier : ChartModifierBase
    {
        public CursorSnappingMode SnappingMode { get; set; }
        public bool UseInterpolation { get; set; }
        public bool ShowTooltip { get; set; }
    }

    public class RolloverModifier : ChartModifierBase
    {
        public ShowTooltipOptions ShowTooltipOn { get; set; }
    }

    public class SeriesSelectionModifier : ChartModifierBase
    {
        /// <summary>
        /// Empty in this stub: no series loses its selection, unlike SciChart, where DeselectAll
        /// clears the selection of every series.
        /// </summary>
        public void DeselectAll() { }
        protected virtual void HandleSlaveMouseEvent(Point mousePoint) { }
    }

    /// <summary>
    /// A double-click does nothing here; SciChart's modifier zooms the surface to the extents of
    /// its data.
    /// </summary>
    public class ZoomExtentsModifier : ChartModifierBase { }
    /// <summary>
    /// Only MinTouchArea is kept; dragging a Y axis does not rescale it as SciChart's modifier
    /// does.
    /// </summary>
    public class YAxisDragModifier : ChartModifierBase
    {
        public double MinTouchArea { get; set; }
    }
}

namespace SciChart.Charting.DrawingTools.TradingModifiers
{
    /// <summary>Creates drawing-tool annotations of a chosen type into a view-model collection.</summary>
    public class TradingAnnotationCreationModifierMvvm : ChartModifierBase
    {
        public IAnnotationViewModel Annotation { get; set; }
        public ObservableCollection<IAnnotationViewModel> AnnotationViewModelsCollection { get; set; } = new ObservableCollection<IAnnotationViewModel>();
        protected virtual void OnAnnotationCreated() { }
    }
}
