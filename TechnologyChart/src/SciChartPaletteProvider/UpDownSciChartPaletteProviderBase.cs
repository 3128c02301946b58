/*
 * Base palette that colours each point of a K data series by its direction. SciChart calls
 * OnBeginSeriesDraw, then OverrideFillBrush and OverrideStrokeColor for each point. The first call
 * caches the series as IKDataSeries, and the per-point calls fall back to the renderable series'
 * own data, or to transparent, when nothing is cached. CheckLongShort classifies each bar as Up,
 * Down or Flat, subclasses map that to brushes and colours, and ReturnPrieviewColor handles flat
 * bars. The fill colour setters keep their brushes in step.
 */
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using TechnologyChart.DataStruct;
using TechnologyChart.Interface;

namespace TechnologyChart.SciChartPaletteProvider
{
    internal abstract class UpDownSciChartPaletteProviderBase : IStrokePaletteProvider, IFillPaletteProvider, IPaletteProviderEx
    {
        #region 属性

        public static Color Green { get; } = (Color)ColorConverter.ConvertFromString("#FF00FF00");
        public static Color Red { get; } = (Color)ColorConverter.ConvertFromString("#FFFF0000");

        public Color ShortFillColor
        {
            get => shortFillColor;
            set
            {
                // The brush is rebuilt only when the colour changes, so setting the same colour
                // keeps the existing brush.
                if (shortFillColor != value)
                {
                    shortFillColor = value;
                    shortFillBrush = new SolidColorBrush(shortFillColor);
                }
            }
        }
        public Color LongFillColor
        {
            get => longFillColor;
            set
            {
                if (longFillColor != value)
                {
                    longFillColor = value;
                    longFillBrush = new SolidColorBrush(longFillColor);
                }
            }
        }
        /// <summary>
        /// Stroke colours are returned as plain colours, so they need no brush cache.
        /// </summary>
        public Color ShortStrokeColor { get; set; }
        public Color LongStrokeColor { get; set; }

        public Color DefaultColor { get; set; } = Colors.White;
        /// <summary>
        /// True compares each bar's close with the previous bar's close. False compares the bar's
        /// own open and close.
        /// </summary>
        public bool IsBarColorBaseOnClosePrice { get; set; } = true;

        #endregion

        #region 字段

        private Color shortFillColor;
        protected SolidColorBrush shortFillBrush;

        private Color longFillColor;
        protected SolidColorBrush longFillBrush;

        /// <summary>
        /// Cached from OnBeginSeriesDraw and used by every per-point call, so one instance serves
        /// one series at a time.
        /// </summary>
        private IKDataSeries dataSeries;

        #endregion

        public UpDownSciChartPaletteProviderBase()
        {
            // Virtual call from the constructor, so a subclass override runs before the subclass
            // constructor body.
            SetDefautStyle();
        }

        protected abstract Brush GetFillBrush(IKDataSeries kDataSeries, int index);
        protected abstract Color? GetStrokeColor(IKDataSeries kDataSeries, int index);

        public abstract void SetDefautStyle();

        public Color GetColor(int index)
        {
            // Passes no renderable series, so it relies on an already cached series and returns
            // Transparent before one exists. The cast expects GetStrokeColor to return a colour.
            return (Color)OverrideStrokeColor(null, index, null);
        }

        public void OnBeginSeriesDraw(IRenderableSeries renderableSeries)
        {
            // The "as" cast leaves the field null for a series that is not IKDataSeries, letting
            // the per-point methods try again.
            dataSeries = renderableSeries.DataSeries as IKDataSeries;
        }

        public Brush OverrideFillBrush(IRenderableSeries renderableSeries, int index, IPointMetadata metadata)
        {
            if (dataSeries == null)
            {
                if (renderableSeries?.DataSeries is IKDataSeries series)
                {
                    dataSeries = series;
                }
                else
                {
                    // Points of a series that is not a K data series get a transparent fill.
                    return Brushes.Transparent;
                }
            }
            return GetFillBrush(dataSeries, index);
        }

        public Color? OverrideStrokeColor(IRenderableSeries renderableSeries, int index, IPointMetadata metadata)
        {
            if (dataSeries == null)
            {
                if (renderableSeries?.DataSeries is IKDataSeries series)
                {
                    dataSeries = series;
                }
                else
                {
                    return Colors.Transparent;
                }
            }
            return GetStrokeColor(dataSeries, index);
        }

        protected UpDownTypeEnum CheckLongShort(int index)
        {
            // Index 0 has no previous bar, so even in close mode it falls back to open versus
            // close. For example, closes of 10 and then 11 give Up, and equal closes give Flat.
            if (IsBarColorBaseOnClosePrice && index > 0)
            {
                var index2 = index - 1;
                if (dataSeries.GetKDate(index2).Close < dataSeries.GetKDate(index).Close)
                {
                    return UpDownTypeEnum.Up;
                }
                else if (dataSeries.GetKDate(index2).Close > dataSeries.GetKDate(index).Close)
                {
                    return UpDownTypeEnum.Down;
                }
                else
                {
                    return UpDownTypeEnum.Flat;
                }
            }
            // For example, open 10 and close 9 give Down; equal open and close give Flat.
            if (dataSeries.GetKDate(index).Open < dataSeries.GetKDate(index).Close)
            {
                return UpDownTypeEnum.Up;
            }
            else if (dataSeries.GetKDate(index).Open > dataSeries.GetKDate(index).Close)
            {
                return UpDownTypeEnum.Down;
            }
            else
            {
                return UpDownTypeEnum.Flat;
            }
        }

        protected Color ReturnPrieviewColor(int index, bool isStroke)
        {
            // Walks back from the previous bar, skipping flat bars, and stops at the first Up or
            // Down. At index 0, or when every earlier bar is flat, DefaultColor (white) is used.
            // The cost grows with the length of the flat run.
            for (int i = index - 1; i >= 0; i--)
            {
                switch (CheckLongShort(i))
                {
                    case UpDownTypeEnum.Up:
                        if (isStroke)
                        {
                            return LongStrokeColor;
                        }
                        return LongFillColor;

                    case UpDownTypeEnum.Down:
                        if (isStroke)
                        {
                            return ShortStrokeColor;
                        }
                        return ShortFillColor;
                }
            }
            return DefaultColor;
        }
    }
}
