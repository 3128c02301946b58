/*
 * Bundles a chart series view model with its bar list, a concurrent queue of bars, annotations,
 * and the style settings inherited from SettingInfo. Name, Stroke and Thickness read or write
 * through to Series. Series must therefore be assigned before Stroke or Thickness is set.
 * Otherwise the setter throws NullReferenceException after the base value has already been stored
 * and announced.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using SciChart.Charting.Model.ChartSeries;
using System.Windows.Media;
namespace CandlestickChart.Models
{
    public class SeriesModel : SettingInfo
    {
        public SeriesModel()
            : base()
        {
            // Only the stroke and thickness flags are turned on; every other SettingInfo flag
            // stays false.
            IsStrokeUsed = true;
            IsThicknessUsed = true;
        }
        public IRenderableSeriesViewModel Series { get; set; }
        public List<KData> AllDatas { get; set; }
        public double CurrentBase { get; set; }
        public string Alias { get; set; }
        public ConcurrentQueue<KData> Queue { get; set; }
        public ObservableCollection<IAnnotationViewModel> Annotations { get; set; }
        public ObservableCollection<AxisMarkerAnnotationViewModel> MarkerAnnotations { get; set; }
        public string Name {
            get
            {
                if(Series != null)
                {
                    return Series.DataSeries.SeriesName;
                }
                else
                {
                    // Reading Name with no Series throws, while setting it with no Series is
                    // silently ignored.
                    throw new Exception("Get Series Name Failed. Because the Series is null. ");
                }
            }
            set
            {
                if(Series != null)
                {
                    Series.DataSeries.SeriesName = value;
                }
            }
        }
        public AutoResetEvent StopSign { get; set; }
        public override Color Stroke {
            get
            {
                return base.Stroke;
            }

            set
            {
                base.Stroke = value;
                Series.Stroke = value;
            }
        }
        public override int Thickness {
            get
            {
                return base.Thickness;
            }

            set
            {
                base.Thickness = value;
                Series.StrokeThickness = value;
            }
        }
    }
}
