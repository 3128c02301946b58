// Stand-in for the SciChart renderer: axes, label and tick providers, coordinate calculators.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Visuals.Events;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Events
{
    public class VisibleRangeChangedEventArgs : EventArgs
    {
        public VisibleRangeChangedEventArgs(IRange oldVisibleRange, IRange newVisibleRange) { OldVisibleRange = oldVisibleRange; NewVisibleRange = newVisibleRange; }
        public IRange OldVisibleRange { get; }
        public IRange NewVisibleRange { get; }
    }
}

namespace SciChart.Charting.Visuals.Axes
{
    public enum AxisAlignment { Default, Left, Right }
    public enum AutoRange { Never, Always }

    /// <summary>The control that shows an axis or cursor label.</summary>
    public class TemplatableControl : ContentControl { }

    public interface IAxis
    {
        IRange DataRange { get; }
        IRange VisibleRange { get; set; }
        string Id { get; }
        DoubleRange GrowBy { get; set; }
        Canvas ModifierAxisCanvas { get; }
        Visibility Visibility { get; set; }
        bool IsHorizontalAxis { get; }
        Rect GetBoundsRelativeTo(UIElement relativeTo);
        ICoordinateCalculator<double> GetCurrentCoordinateCalculator();
        void AnimateVisibleRangeTo(IRange range, TimeSpan duration);
    }

    /// <summary>An axis stores its settings; its coordinate calculator maps its visible range linearly onto its size.</summary>
    public abstract class AxisBase : Control, IAxis
    {
        public static readonly DependencyProperty VisibleRangeProperty = DependencyProperty.Register(nameof(VisibleRange), typeof(IRange), typeof(AxisBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((AxisBase)d).VisibleRangeChanged?.Invoke(d, new VisibleRangeChangedEventArgs((IRange)e.OldValue, (IRange)e.NewValue))));
        public static readonly DependencyProperty LabelProviderProperty = DependencyProperty.Register(nameof(LabelProvider), typeof(ILabelProvider), typeof(AxisBase),
            new PropertyMetadata(null, (d, e) => { if (e.NewValue is LabelProviderBase provider) provider.ParentAxis = (IAxis)d; }));
        public static readonly DependencyProperty TickProviderProperty = DependencyProperty.Register(nameof(TickProvider), typeof(ITickProvider), typeof(AxisBase));

        public event EventHandler<VisibleRangeChangedEventArgs> VisibleRangeChanged;
        public ISciChartSurface ParentSurface { get; internal set; }
        public string Id { get; set; }
        public AxisAlignment AxisAlignment { get; set; }
        public DoubleRange GrowBy { get; set; }
        public Canvas ModifierAxisCanvas { get; } = new Canvas();
        public IRange VisibleRange { get => (IRange)GetValue(VisibleRangeProperty); set => SetValue(VisibleRangeProperty, value); }
        public ILabelProvider LabelProvider { get => (ILabelProvider)GetValue(LabelProviderProperty); set => SetValue(LabelProviderProperty, value); }
        public ITickProvider TickProvider { get => (ITickProvider)GetValue(TickProviderProperty); set => SetValue(TickProviderProperty, value); }

        /// <summary>Nothing is animated: the range is set at once.</summary>
        public void AnimateVisibleRangeTo(IRange range, TimeSpan duration) => VisibleRange = range;

        /// <summary>The range an axis shows before one is set.</summary>
        protected static readonly DoubleRange DefaultRange = new DoubleRange(0, 10);

        /// <summary>The first series on the surface: its X values for an X axis, its Y values for a Y axis.</summary>
        protected IList FirstSeriesValues
        {
            get
            {
                var dataSeries = ParentSurface?.RenderableSeries.FirstOrDefault()?.DataSeries;
                return IsHorizontalAxis ? dataSeries?.XValues : dataSeries?.YValues;
            }
        }

        public virtual IRange DataRange
        {
            get
            {
                var values = FirstSeriesValues?.Cast<IComparable>().ToList();
                return values == null || values.Count == 0 ? null : new DoubleRange(Convert.ToDouble(values.Min()), Convert.ToDouble(values.Max()));
            }
        }

        /// <summary>An axis in its surface's X axes is horizontal.</summary>
        public bool IsHorizontalAxis => ParentSurface?.XAxes.Contains(this) == true;

        public Rect GetBoundsRelativeTo(UIElement relativeTo) => relativeTo == null ? new Rect(RenderSize) : new Rect(TranslatePoint(new Point(), relativeTo), RenderSize);

        /// <summary>An axis spans the plot area of its surface (its own size when it has no surface).</summary>
        protected double Size
        {
            get
            {
                FrameworkElement plotArea = ParentSurface?.ModifierSurface ?? (FrameworkElement)this;
                return IsHorizontalAxis ? plotArea.ActualWidth : plotArea.ActualHeight;
            }
        }

        public virtual IComparable GetDataValue(double pixelCoordinate) => GetCurrentCoordinateCalculator().GetDataValue(pixelCoordinate);

        public virtual ICoordinateCalculator<double> GetCurrentCoordinateCalculator()
            => new LinearCoordinateCalculator(VisibleRange?.AsDoubleRange() ?? DefaultRange, Size, !IsHorizontalAxis);
    }

    public class NumericAxis : AxisBase { }

    public class NumericAxisForMvvm : NumericAxis { }

    /// <summary>An X axis over the index of each point; its data range is the index range of the first series.</summary>
    public class CategoryDateTimeAxis : AxisBase
    {
        public override IRange DataRange => FirstSeriesValues is IList x && x.Count > 0 ? new IndexRange(0, x.Count - 1) : null;

        public override ICoordinateCalculator<double> GetCurrentCoordinateCalculator()
            => new CategoryCoordinateCalculator<DateTime>(VisibleRange?.AsDoubleRange() ?? DefaultRange, Size, !IsHorizontalAxis, FirstSeriesValues?.Cast<DateTime>().ToList() ?? new List<DateTime>());
    }
}

namespace SciChart.Charting.Visuals.Axes.LabelProviders
{
    public interface ILabelProvider
    {
        string FormatLabel(IComparable dataValue);
    }

    public abstract class LabelProviderBase : ILabelProvider
    {
        /// <summary>The axis this provider was set on.</summary>
        public Axes.IAxis ParentAxis { get; set; }
        public abstract string FormatLabel(IComparable dataValue);
        public abstract string FormatCursorLabel(IComparable dataValue);
    }
}

namespace SciChart.Charting.Numerics.TickProviders
{
    public interface ITickProvider { }
    public interface IAxisParams { }

    public class NumericTickProvider : ITickProvider
    {
        public virtual IList<double> GetMajorTicks(IAxisParams axis) => new List<double>();
    }
}

namespace SciChart.Charting.Numerics.CoordinateCalculators
{
    public interface ICoordinateCalculator<T> where T : IComparable
    {
        double GetCoordinate(T dataValue);
        T GetDataValue(double pixelCoordinate);
    }

    public interface ICategoryCoordinateCalculator<T> : ICoordinateCalculator<double> where T : IComparable
    {
        T TransformIndexToData(int index);
    }

    /// <summary>Converts between data and pixels linearly from a visible range and an axis size (a vertical axis grows upwards).</summary>
    internal class LinearCoordinateCalculator : ICoordinateCalculator<double>
    {
        readonly DoubleRange range;
        readonly double size;
        readonly bool flip;

        public LinearCoordinateCalculator(DoubleRange range, double size, bool flip) { this.range = range; this.size = size; this.flip = flip; }

        public double GetCoordinate(double dataValue)
        {
            double pixel = range.Diff == 0 ? 0 : (dataValue - range.Min) / range.Diff * size;
            return flip ? size - pixel : pixel;
        }

        public double GetDataValue(double pixelCoordinate)
        {
            double pixel = flip ? size - pixelCoordinate : pixelCoordinate;
            return size == 0 ? range.Min : range.Min + pixel / size * range.Diff;
        }
    }

    /// <summary>A linear calculator over point indexes that also maps an index to the X value at that index.</summary>
    internal class CategoryCoordinateCalculator<T> : LinearCoordinateCalculator, ICategoryCoordinateCalculator<T> where T : IComparable
    {
        readonly IList<T> xValues;

        public CategoryCoordinateCalculator(DoubleRange range, double size, bool flip, IList<T> xValues) : base(range, size, flip) { this.xValues = xValues; }

        public T TransformIndexToData(int index) => xValues.Count == 0 ? default : xValues[Math.Max(0, Math.Min(index, xValues.Count - 1))];
    }
}
