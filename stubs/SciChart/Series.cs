// Stand-in for the SciChart renderer: renderable series, palette providers and point markers.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.RenderableSeries;

namespace SciChart.Charting.Model.ChartData
{
    public class SeriesInfo
    {
        public string SeriesName { get; set; }
        public IComparable XValue { get; set; }
        public IComparable YValue { get; set; }
        public double Value { get; set; }
        public bool IsVisible { get; set; }
    }

    /// <summary>The series values under the cursor, as a rollover or legend hands them on.</summary>
    public class ChartDataObject
    {
        public ObservableCollection<SeriesInfo> SeriesInfo { get; set; } = new ObservableCollection<SeriesInfo>();
    }
}

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public struct HitTestInfo
    {
        public bool IsVerticalHit { get; set; }
    }

    public interface IRenderableSeries
    {
        IDataSeries DataSeries { get; set; }
        bool IsSelected { get; set; }
        HitTestInfo VerticalSliceHitTest(Point mousePoint, bool interpolate);
        SeriesInfo GetSeriesInfo(HitTestInfo hitTestInfo);
    }
}

namespace SciChart.Charting.Visuals.PaletteProviders
{
    public interface IPaletteProvider
    {
        void OnBeginSeriesDraw(IRenderableSeries rSeries);
    }

    public interface IStrokePaletteProvider : IPaletteProvider
    {
        Color? OverrideStrokeColor(IRenderableSeries rSeries, int index, IPointMetadata metadata);
    }

    public interface IFillPaletteProvider : IPaletteProvider
    {
        Brush OverrideFillBrush(IRenderableSeries rSeries, int index, IPointMetadata metadata);
    }
}

namespace SciChart.Charting.Visuals.PointMarkers
{
    public abstract class BasePointMarker : Control
    {
        /// <summary>
        /// Stroke, Fill and StrokeThickness are plain properties here. In SciChart they are
        /// dependency properties, so in this stub a XAML binding cannot target them and nothing
        /// redraws when they change.
        /// </summary>
        public Color Stroke { get; set; }
        public Color Fill { get; set; }
        public double StrokeThickness { get; set; }
    }

    public class EllipsePointMarker : BasePointMarker { }

    public class SpritePointMarker : BasePointMarker
    {
        public ControlTemplate PointMarkerTemplate { get; set; }
    }
}
