/*
 * Snaps both ends of a drawn annotation onto the nearest price of the K bar under each end, but
 * only while the chart view's static magnet mode is on. Annotation views call AlignNear from their
 * Update override after the base update has placed them, so each redraw snaps Y1 and Y2 again.
 * GetNearValue picks the price for one point.
 */
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using System;
using System.Collections.Generic;
using TechnologyChart.DataStruct;
using TechnologyChart.Interface;

namespace TechnologyChart.Annotations
{
    public static class AnnotationExtension
    {
        public static void AlignNear(this AnnotationBase annotationBase)
        {
            // With magnet mode off, Y1 and Y2 stay where the user put them.
            if (!Views.TechnologyChartView.IsMagnetMode) { return; }

            var parentSurface = annotationBase.ParentSurface;
            // Only the first series and the first X axis are read; if either is missing, nothing
            // changes.
            if (parentSurface.RenderableSeries.Count > 0 && parentSurface.XAxes.Count > 0)
            {
                if (parentSurface.RenderableSeries[0].DataSeries is IDataSeries dataSeries)
                {
                    if (parentSurface.XAxes[0].GetCurrentCoordinateCalculator() is ICategoryCoordinateCalculator<DateTime> xCoord)
                    {
                        // X1 and X2 hold category indexes. Their text is parsed as an int and
                        // mapped back to the bar's DateTime, so text that is not an integer makes
                        // int.Parse throw.
                        DateTime x1 = xCoord.TransformIndexToData(int.Parse(annotationBase.X1.ToString()));
                        DateTime x2 = xCoord.TransformIndexToData(int.Parse(annotationBase.X2.ToString()));
                        var y1 = GetNearValue(dataSeries, x1, (double)annotationBase.Y1);
                        var y2 = GetNearValue(dataSeries, x2, (double)annotationBase.Y2);
                        // Y1 and Y2 are written only when the snapped price differs from the
                        // current one.
                        if ((double)annotationBase.Y1 != y1)
                        {
                            annotationBase.Y1 = y1;
                        }
                        if ((double)annotationBase.Y2 != y2)
                        {
                            annotationBase.Y2 = y2;
                        }
                    }
                }
            }
        }
        private static double GetNearValue(IDataSeries dataSeries, DateTime x, double price)
        {
            if (dataSeries is IKDataSeries kDataSeries)
            {
                // An empty series snaps to 0.
                if (kDataSeries.KDataValues.Count == 0) { return 0; }
                var kData = kDataSeries.GetKDate(x);
                // A time with no bar falls back to the last bar.
                if (kData is null)
                {
                    kData = kDataSeries.KDataValues[kDataSeries.KDataValues.Count - 1];
                }

                var cl = (double)kData.Close;
                // For this series type the close is the only candidate.
                if (dataSeries is XyyKDataDataSeries<double> xyyKData)
                {
                    return cl;
                }
                var op = (double)kData.Open;
                var hi = (double)kData.High;
                var lo = (double)kData.Low;
                List<double> prices = new List<double>();
                prices.Add(hi);
                prices.Add(lo);
                prices.Add(cl);
                // Open is the seed, and a candidate replaces it only when strictly closer, so ties
                // keep the earlier of open, high, low and close. Example: price 10.2 with O 10, H
                // 10.5, L 9.8 and C 10.3 gives distances 0.2, 0.3, 0.4 and 0.1, so the result is
                // 10.3.
                double near = op;
                foreach (var item in prices)
                {
                    if (Math.Abs(price - item) < Math.Abs(price - near))
                    {
                        near = item;
                    }
                }
                return near;
            }
            else
            {
                // A series that is not an IKDataSeries keeps the given price.
                return price;
            }
        }

    }
}
