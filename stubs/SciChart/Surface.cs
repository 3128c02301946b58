// Stand-in for the SciChart renderer: chart surfaces and panes, which store their axes, series and annotations and draw nothing.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Framework;

namespace SciChart.Charting.Visuals
{
    public interface ISciChartSurface : ISuspendable
    {
        AxisCollection XAxes { get; }
        AxisCollection YAxes { get; }
        ObservableCollection<IRenderableSeries> RenderableSeries { get; }
        Canvas ModifierSurface { get; }
    }

    public class AxisCollection : ObservableCollection<IAxis> { }

    public class SciChartExceptionEventArgs : EventArgs
    {
        public SciChartExceptionEventArgs(Exception exception) { Exception = exception; }
        public Exception Exception { get; }
    }

    /// <summary>Binds a surface's annotations to a view-model collection of annotation view models.</summary>
    public class AnnotationsBinding : Binding
    {
        public AnnotationsBinding(string path) : base(path) { }
    }

    /// <summary>Shows only its modifier surface, an empty canvas over the whole plot area that modifiers and annotations measure.</summary>
    public class SciChartSurface : ContentControl, ISciChartSurface
    {
        public static readonly DependencyProperty AnnotationsProperty = DependencyProperty.Register(nameof(Annotations), typeof(IEnumerable), typeof(SciChartSurface));

        /// <summary>The key is kept; the stand-in validates none, so no key unlocks anything.</summary>
        static string runtimeLicenseKey;

        public static void SetRuntimeLicenseKey(string key) => runtimeLicenseKey = key;

        public SciChartSurface()
        {
            Content = ModifierSurface;
            Loaded += (s, e) => OnSciChartSurfaceLoaded();
            XAxes.CollectionChanged += (s, e) => Adopt(e.NewItems);
            YAxes.CollectionChanged += (s, e) => Adopt(e.NewItems);
            RenderableSeries.CollectionChanged += (s, e) =>
            {
                foreach (var series in e.NewItems?.OfType<IRenderableSeries>() ?? Enumerable.Empty<IRenderableSeries>())
                    if (series.DataSeries != null) series.DataSeries.ParentSurface = this;
            };
        }

        void Adopt(IList axes)
        {
            foreach (var axis in axes?.OfType<AxisBase>() ?? Enumerable.Empty<AxisBase>()) axis.ParentSurface = this;
        }

        /// <summary>
        /// This stub never raises this event, since it renders nothing. SciChart raises it when
        /// drawing a frame throws.
        /// </summary>
        public event EventHandler<SciChartExceptionEventArgs> OnRenderException;
        public AxisCollection XAxes { get; } = new AxisCollection();
        public AxisCollection YAxes { get; } = new AxisCollection();
        public ObservableCollection<IRenderableSeries> RenderableSeries { get; } = new ObservableCollection<IRenderableSeries>();
        public Canvas ModifierSurface { get; } = new Canvas();
        public IEnumerable Annotations { get => (IEnumerable)GetValue(AnnotationsProperty); set => SetValue(AnnotationsProperty, value); }
        public IAxis XAxis { get => XAxes.Count > 0 ? XAxes[0] : null; set { XAxes.Clear(); XAxes.Add(value); } }
        public IAxis YAxis { get => YAxes.Count > 0 ? YAxes[0] : null; set { YAxes.Clear(); YAxes.Add(value); } }
        /// <summary>
        /// Both properties return the modifier canvas. SciChart keeps separate panels for grid
        /// lines and for rendering.
        /// </summary>
        public object GridLinesPanel => ModifierSurface;
        public object RenderSurface => ModifierSurface;
        public IUpdateSuspender SuspendUpdates() => new UpdateSuspender();

        /// <summary>Shows all the data: each axis's visible range becomes its data range.</summary>
        public void ZoomExtents()
        {
            foreach (var axis in XAxes.Concat(YAxes))
                if (axis.DataRange != null) axis.VisibleRange = axis.DataRange;
        }

        /// <summary>
        /// This is empty here. In SciChart it asks the surface to redraw, but this stub has nothing
        /// to redraw.
        /// </summary>
        public void InvalidateElement() { }
        protected virtual void OnSciChartSurfaceLoaded() { }
    }
}

namespace SciChart.Charting.Visuals.TradeChart
{
    public interface IChildPane
    {
        string Title { get; set; }
        ICommand ClosePaneCommand { get; set; }
        void ZoomExtents();
    }

    public class SciChartGroup : ItemsControl { }
}

namespace SciChart.Charting.ViewportManagers
{
    public interface IViewportManager
    {
        void ZoomExtents();
    }

    public class DefaultViewportManager : IViewportManager
    {
        /// <summary>
        /// This does nothing here. SciChart's default viewport manager zooms its surface to fit the
        /// data.
        /// </summary>
        public void ZoomExtents() { }
    }
}
