// Stand-in for the SciChart renderer: the view models of series, axes and annotations for MVVM charts; they store what is set.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Data.Model;

namespace SciChart.Charting.Model.ChartSeries
{
    /// <summary>Stores property values by name and raises PropertyChanged when one changes.</summary>
    public abstract class BindableObject : INotifyPropertyChanged
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected T Get<T>(T fallback = default, [CallerMemberName] string name = null) => values.TryGetValue(name, out var v) ? (T)v : fallback;

        protected void Set<T>(T value, [CallerMemberName] string name = null)
        {
            if (values.TryGetValue(name, out var old) && Equals(old, value)) return;
            values[name] = value;
            OnPropertyChanged(name);
        }
    }

    public interface ISciChartElementViewModel { }

    public interface IRenderableSeriesViewModel : ISciChartElementViewModel
    {
        IDataSeries DataSeries { get; set; }
        bool IsSelected { get; set; }
        bool IsVisible { get; set; }
        IPaletteProvider PaletteProvider { get; set; }
        Color? Stroke { get; set; }
        int StrokeThickness { get; set; }
        string XAxisId { get; set; }
        string YAxisId { get; set; }
    }

    public abstract class BaseRenderableSeriesViewModel : BindableObject, IRenderableSeriesViewModel
    {
        public event EventHandler SelectionChanged;
        public IDataSeries DataSeries { get => Get<IDataSeries>(); set => Set(value); }
        public bool IsSelected { get => Get<bool>(); set { if (value == IsSelected) return; Set(value); SelectionChanged?.Invoke(this, EventArgs.Empty); } }
        public bool IsVisible { get => Get(true); set => Set(value); }
        public IPaletteProvider PaletteProvider { get => Get<IPaletteProvider>(); set => Set(value); }
        public Color? Stroke { get => Get<Color?>(); set => Set(value); }
        public int StrokeThickness { get => Get(1); set => Set(value); }
        public string XAxisId { get => Get(AxisBaseViewModel.DefaultAxisId); set => Set(value); }
        public string YAxisId { get => Get(AxisBaseViewModel.DefaultAxisId); set => Set(value); }
        public bool AntiAliasing { get => Get(true); set => Set(value); }
        public double Opacity { get => Get(1d); set => Set(value); }
        public string StyleKey { get => Get<string>(); set => Set(value); }
        public double ZeroLineY { get => Get<double>(); set => Set(value); }
    }

    public class LineRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
        public BasePointMarker PointMarker { get => Get<BasePointMarker>(); set => Set(value); }
        public double[] StrokeDashArray { get => Get<double[]>(); set => Set(value); }
    }

    public class MountainRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
        public Brush Fill { get => Get<Brush>(); set => Set(value); }
    }

    public class ColumnRenderableSeriesViewModel : BaseRenderableSeriesViewModel { }

    public class StackedColumnRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
        public Brush Fill { get => Get<Brush>(); set => Set(value); }
    }

    public class BandRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
        public Color? Fill { get => Get<Color?>(); set => Set(value); }
        public Color? FillY1 { get => Get<Color?>(); set => Set(value); }
        public Color? StrokeY1 { get => Get<Color?>(); set => Set(value); }
    }

    public class OhlcRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
        public Color? StrokeUp { get => Get<Color?>(); set => Set(value); }
        public Color? StrokeDown { get => Get<Color?>(); set => Set(value); }
    }

    public class CandlestickRenderableSeriesViewModel : OhlcRenderableSeriesViewModel
    {
        public Brush FillUp { get => Get<Brush>(); set => Set(value); }
        public Brush FillDown { get => Get<Brush>(); set => Set(value); }
    }

    public interface IAxisViewModel : ISciChartElementViewModel
    {
        string Id { get; set; }
        AxisAlignment AxisAlignment { get; set; }
        string AxisTitle { get; set; }
        string TextFormatting { get; set; }
        string CursorTextFormatting { get; set; }
        ILabelProvider LabelProvider { get; set; }
        Visibility Visibility { get; set; }
    }

    public abstract class AxisBaseViewModel : BindableObject, IAxisViewModel
    {
        internal const string DefaultAxisId = "DefaultAxisId";
        public string Id { get => Get(DefaultAxisId); set => Set(value); }
        public AxisAlignment AxisAlignment { get => Get<AxisAlignment>(); set => Set(value); }
        public string AxisTitle { get => Get<string>(); set => Set(value); }
        public string TextFormatting { get => Get<string>(); set => Set(value); }
        public string CursorTextFormatting { get => Get<string>(); set => Set(value); }
        public ILabelProvider LabelProvider { get => Get<ILabelProvider>(); set => Set(value); }
        public Visibility Visibility { get => Get(Visibility.Visible); set => Set(value); }
        public AutoRange AutoRange { get => Get<AutoRange>(); set => Set(value); }
        public bool AutoTicks { get => Get(true); set => Set(value); }
        public DoubleRange GrowBy { get => Get<DoubleRange>(); set => Set(value); }
        public bool DrawMajorBands { get => Get<bool>(); set => Set(value); }
        public bool DrawMajorTicks { get => Get(true); set => Set(value); }
        public bool DrawMinorGridLines { get => Get(true); set => Set(value); }
        public bool DrawMinorTicks { get => Get(true); set => Set(value); }
        public double FontSize { get => Get(12d); set => Set(value); }
        public string StyleKey { get => Get<string>(); set => Set(value); }
    }

    public class NumericAxisViewModel : AxisBaseViewModel { }

    public interface IAnnotationViewModel : ISciChartElementViewModel
    {
        event EventHandler Selected;
        event EventHandler Unselected;
        IComparable X1 { get; set; }
        IComparable X2 { get; set; }
        IComparable Y1 { get; set; }
        IComparable Y2 { get; set; }
        bool IsHidden { get; set; }
        bool IsSelected { get; set; }
        bool IsEditable { get; set; }
        bool CanEditText { get; set; }
    }

    public abstract class BaseAnnotationViewModel : BindableObject, IAnnotationViewModel
    {
        public event EventHandler Selected;
        public event EventHandler Unselected;
        /// <summary>The annotation control the chart shows for this view model.</summary>
        public virtual Type ViewType => typeof(CustomAnnotation);
        public IComparable X1 { get => Get<IComparable>(); set => Set(value); }
        public IComparable X2 { get => Get<IComparable>(); set => Set(value); }
        public IComparable Y1 { get => Get<IComparable>(); set => Set(value); }
        public IComparable Y2 { get => Get<IComparable>(); set => Set(value); }
        public string XAxisId { get => Get(AxisBaseViewModel.DefaultAxisId); set => Set(value); }
        public string YAxisId { get => Get(AxisBaseViewModel.DefaultAxisId); set => Set(value); }
        public AnnotationCoordinateMode CoordinateMode { get => Get<AnnotationCoordinateMode>(); set => Set(value); }
        public bool IsHidden { get => Get<bool>(); set => Set(value); }
        public bool IsEditable { get => Get<bool>(); set => Set(value); }
        public bool CanEditText { get => Get<bool>(); set => Set(value); }
        public bool IsSelected
        {
            get => Get<bool>();
            set
            {
                if (value == IsSelected) return;
                Set(value);
                (value ? Selected : Unselected)?.Invoke(this, EventArgs.Empty);
            }
        }
        public Brush Background { get => Get<Brush>(); set => Set(value); }
        public Brush Foreground { get => Get<Brush>(); set => Set(value); }
        public Color? Stroke { get => Get<Color?>(); set => Set(value); }
        public double StrokeThickness { get => Get(1d); set => Set(value); }
        public DoubleCollection StrokeDashArray { get => Get<DoubleCollection>(); set => Set(value); }
        public double FontSize { get => Get(12d); set => Set(value); }
        public FontWeight FontWeight { get => Get(FontWeights.Normal); set => Set(value); }
        public HorizontalAnchorPoint HorizontalAnchorPoint { get => Get<HorizontalAnchorPoint>(); set => Set(value); }
        public VerticalAnchorPoint VerticalAnchorPoint { get => Get<VerticalAnchorPoint>(); set => Set(value); }
    }

    public class CustomAnnotationViewModel : BaseAnnotationViewModel { }

    public class CompositeAnnotationViewModel : BaseAnnotationViewModel
    {
        public override Type ViewType => typeof(CompositeAnnotationForMvvm);
        ObservableCollection<IAnnotationViewModel> annotations = new ObservableCollection<IAnnotationViewModel>();
        public ObservableCollection<IAnnotationViewModel> Annotations { get => annotations; set { annotations = value; OnPropertyChanged(nameof(Annotations)); } }
    }

    public class TextAnnotationViewModel : BaseAnnotationViewModel
    {
        public override Type ViewType => typeof(TextAnnotation);
        public string Text { get => Get<string>(); set => Set(value); }
    }

    /// <summary>
    /// This keeps the base ViewType of CustomAnnotation. SciChart shows a box annotation for this
    /// view model.
    /// </summary>
    public class BoxAnnotationViewModel : BaseAnnotationViewModel { }

    public class LineAnnotationViewModel : BaseAnnotationViewModel
    {
        public override Type ViewType => typeof(LineAnnotationForMvvm);
    }

    /// <summary>
    /// This keeps the base ViewType of CustomAnnotation. SciChart shows a line-arrow annotation for
    /// this view model.
    /// </summary>
    public class LineArrowAnnotationViewModel : BaseAnnotationViewModel { }

    public abstract class LineAnnotationWithLabelsBaseViewModel : BaseAnnotationViewModel
    {
        public bool ShowLabel { get => Get<bool>(); set => Set(value); }
        public LabelPlacement LabelPlacement { get => Get<LabelPlacement>(); set => Set(value); }
        public string LabelTextFormatting { get => Get<string>(); set => Set(value); }
    }

    /// <summary>
    /// This keeps the base ViewType of CustomAnnotation. SciChart shows a horizontal-line
    /// annotation for this view model.
    /// </summary>
    public class HorizontalLineAnnotationViewModel : LineAnnotationWithLabelsBaseViewModel
    {
        public HorizontalAlignment HorizontalAlignment { get => Get(HorizontalAlignment.Right); set => Set(value); }
    }

    /// <summary>
    /// This keeps the base ViewType of CustomAnnotation. SciChart shows a vertical-line annotation
    /// for this view model.
    /// </summary>
    public class VerticalLineAnnotationViewModel : LineAnnotationWithLabelsBaseViewModel { }

    /// <summary>
    /// This keeps the base ViewType of CustomAnnotation. SciChart shows an axis-marker annotation
    /// for this view model.
    /// </summary>
    public class AxisMarkerAnnotationViewModel : BaseAnnotationViewModel
    {
        public string FormattedValue { get => Get<string>(); set => Set(value); }
    }
}

namespace SciChart.Charting.DrawingTools.TradingAnnotations.ViewModels
{
    public interface ITradingAnnotationViewModel : IAnnotationViewModel
    {
        IAnnotation Annotation { get; set; }
    }

    /// <summary>A drawing-tool annotation; Annotation is the view the chart made for it.</summary>
    public abstract class TradingAnnotationViewModel : BaseAnnotationViewModel, ITradingAnnotationViewModel
    {
        public IAnnotation Annotation { get; set; }
    }

    /// <summary>
    /// Each of these drawing-tool view models keeps the CustomAnnotation view type. SciChart gives
    /// each one its own drawing-tool annotation control.
    /// </summary>
    public class BrushAnnotationViewModel : TradingAnnotationViewModel { }
    public class PitchforkAnnotationViewModel : TradingAnnotationViewModel { }
    public class XabcdAnnotationViewModel : TradingAnnotationViewModel { }
    public class HeadAndShouldersAnnotationViewModel : TradingAnnotationViewModel { }
    public class ElliotWaveAnnotationViewModel : TradingAnnotationViewModel { }
    public class FibonacciRetracementAnnotationViewModel : TradingAnnotationViewModel { }
    public class FibonacciExtensionAnnotationViewModel : TradingAnnotationViewModel { }
}
