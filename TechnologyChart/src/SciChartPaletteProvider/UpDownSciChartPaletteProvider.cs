/*
 * Colours rising bars red and falling bars green, for both fills and strokes. A flat bar takes the
 * colour of the nearest earlier rising or falling bar, through the base class's backward search.
 */
using System.Windows.Media;
using SciChart.Charting.Visuals.PaletteProviders;

namespace TechnologyChart.SciChartPaletteProvider
{
    internal class UpDownSciChartPaletteProvider : UpDownSciChartPaletteProviderBase
    {
        public UpDownSciChartPaletteProvider()
        {
        }

        public override void SetDefautStyle()
        {
            // Called from the base constructor, so it runs before this class's constructor body.
            ShortFillColor = Green;
            LongFillColor = Red;
            ShortStrokeColor = Green;
            LongStrokeColor = Red;
        }

        protected override Brush GetFillBrush(Interface.IKDataSeries kDataSeries, int index)
        {
            switch (CheckLongShort(index))
            {
                case DataStruct.UpDownTypeEnum.Up:
                    // The cached brushes are reused for rising and falling bars, so no brush is
                    // built per point.
                    return longFillBrush;

                case DataStruct.UpDownTypeEnum.Down:
                    return shortFillBrush;

                default:
                    // For a flat bar a new brush is built on each call, using the nearest earlier
                    // non-flat colour, or DefaultColor when there is none.
                    return new SolidColorBrush(ReturnPrieviewColor(index, false));
            }
        }

        protected override Color? GetStrokeColor(Interface.IKDataSeries kDataSeries, int index)
        {
            switch (CheckLongShort(index))
            {
                case DataStruct.UpDownTypeEnum.Up:
                    return LongStrokeColor;

                case DataStruct.UpDownTypeEnum.Down:
                    return ShortStrokeColor;

                default:
                    // Same backward search as the fill, but returning the stroke colours.
                    return ReturnPrieviewColor(index, true);
            }
        }
    }
}
