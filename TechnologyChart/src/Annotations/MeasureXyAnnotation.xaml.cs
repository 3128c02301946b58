/*
 * Builds a measurement summary for the span of K bars between the annotation's two X anchors and
 * shows it in MeasureText. On each Update it orders the anchors, maps them to dates and series
 * indexes, and scans the bars in between for high, low and volume. It then writes start and end
 * time, open, high, low, close, volume sum, bar count, change and change percent as lines of text.
 * All of this work runs only on a category DateTime X axis, using the first renderable series.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using TechnologyChart.DataStruct;
using TechnologyChart.Interface;

namespace TechnologyChart.Annotations
{
    /// <summary>
    /// MeasureXyAnnotation.xaml 的交互逻辑
    /// </summary>
    public partial class MeasureXyAnnotation : CompositeAnnotationForMvvm
    {
        public MeasureXyAnnotation()
        {
            // The collection is assigned before InitializeComponent, so anything the loaded markup
            // adds to Annotations has somewhere to go.
            Annotations = new ObservableCollection<IAnnotation>();
            InitializeComponent();
        }

        public override void Update(ICoordinateCalculator<double> xCoordCalc, ICoordinateCalculator<double> yCoordCalc)
        {
            base.Update(xCoordCalc, yCoordCalc);
            // Reads the first renderable series of the parent surface.
            IDataSeries dataSeries = (ParentSurface as SciChartSurface).RenderableSeries[0].DataSeries;
            if (dataSeries == null) return;
            // ds is used later without a check, because its KDate lookups produce the open and
            // close values.
            var ds = dataSeries as IKDataSeries;
            if (xCoordCalc is ICategoryCoordinateCalculator<DateTime> xCat_calc)
            {
                double o_xaxis_y1 = double.Parse(X1.ToString());
                double o_xaxis_y2 = double.Parse(X2.ToString());

                // Puts the smaller anchor first. Example: X1 12 and X2 5 give xaxis_y1 5 and
                // xaxis_y2 12, so dragging in either direction measures the same range.
                double xaxis_y2 = o_xaxis_y1.CompareTo(o_xaxis_y2) < 0 ? o_xaxis_y2 : o_xaxis_y1;
                double xaxis_y1 = o_xaxis_y1.CompareTo(o_xaxis_y2) < 0 ? o_xaxis_y1 : o_xaxis_y2;
                DateTime x1 = xCat_calc.TransformIndexToData((int)xaxis_y1);
                DateTime x2 = xCat_calc.TransformIndexToData((int)xaxis_y2);

                // An exact search returns -1 when the date is not in the series.
                int startIndex = dataSeries.FindIndex(x1, SciChart.Charting.Common.Extensions.SearchMode.Exact);
                int endIndex = dataSeries.FindIndex(x2, SciChart.Charting.Common.Extensions.SearchMode.Exact);
                // If the start date is not in the series, the range begins at the first bar. x1 is
                // recomputed so the later GetKDate calls use a date that exists.
                if (startIndex == -1)
                {
                    startIndex = 0;
                    x1 = xCat_calc.TransformIndexToData(startIndex);
                }
                // If the end date is not in the series, the range ends at the last bar.
                if (endIndex == -1)
                {
                    endIndex = dataSeries.Count - 1;
                    x2 = xCat_calc.TransformIndexToData(endIndex);
                }
                // The extreme seeds make the first bar's high and low replace them.
                var max = double.MinValue;
                var min = double.MaxValue;
                double volume_sum = 0;
                // The loop includes both ends and fetches each bar by date through the calculator,
                // not by series index.
                for (int i = startIndex; i <= endIndex; i++)
                {
                    if (dataSeries is IKDataSeries kDataSeries)
                    {
                        var kD = kDataSeries.GetKDate(xCat_calc.TransformIndexToData(i));
                        var high = (double)kD.High;
                        var low = (double)kD.Low;
                        var volume = kD.Volume;

                        if (high > max)
                        {
                            max = high;
                        }
                        if (low < min)
                        {
                            min = low;
                        }
                        volume_sum += volume;
                    }
                }
                // The bar before the range, clamped to 0, is the base for the percent change. When
                // the range starts at bar 0, the start bar itself is the base.
                int start = startIndex - 1;
                if (start < 0)
                {
                    start = 0;
                }

                var kdStart = ds.GetKDate(x1);
                // The change is the end close minus the start close. Example: base close 10, start
                // close 10.5 and end close 11 give amount 0.5 and scale 0.05, which shows as 5.00
                // % under P2.
                var amount = ds.GetKDate(x2).Close - kdStart.Close;
                var scale = amount / ds.GetKDate(xCat_calc.TransformIndexToData(start)).Close;
                StringBuilder sb = new StringBuilder();
                sb.Append("起：");
                sb.Append(x1.ToString("yyyyMMdd HH:mm:ss"));
                sb.Append(Environment.NewLine);
                sb.Append("止：");
                sb.Append(x2.ToString("yyyyMMdd HH:mm:ss"));
                sb.Append(Environment.NewLine);
                sb.Append("开：");
                sb.Append(kdStart.Open.ToString());
                sb.Append(Environment.NewLine);
                sb.Append("高：");
                sb.Append(max);
                sb.Append(Environment.NewLine);
                sb.Append("低：");
                sb.Append(min);
                sb.Append(Environment.NewLine);
                sb.Append("收：");
                sb.Append(ds.GetKDate(x2).Close.ToString());
                sb.Append(Environment.NewLine);
                sb.Append("成交量：");
                sb.Append(volume_sum);
                sb.Append(Environment.NewLine);
                sb.Append("KBar个数：");
                // This shows the index difference, so bars 3 through 7 display 4.
                sb.Append(endIndex - startIndex);
                sb.Append(Environment.NewLine);
                sb.Append("涨跌：");
                // The change is shown with at most four decimals.
                sb.Append(amount.ToString("0.####"));
                sb.Append(Environment.NewLine);
                sb.Append("涨跌幅：");
                sb.Append(scale.ToString("P2"));
                sb.Append(Environment.NewLine);
                MeasureText.Text = sb.ToString();
            }
        }
    }
}
