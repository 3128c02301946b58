/*
 * Extends SciChart's IPaletteProvider with long and short stroke and fill colors, a default color,
 * and a switch for coloring bars by close price; GetColor and OverrideFillBrush choose colors per
 * point index.
 */
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.RenderableSeries;

namespace TechnologyChart.Interface
{
    internal interface IPaletteProviderEx : IPaletteProvider
    {
        void SetDefautStyle();

        Color ShortStrokeColor { get; set; }
        Color LongStrokeColor { get; set; }
        Color ShortFillColor { get; set; }
        Color LongFillColor { get; set; }
        Color DefaultColor { get; set; }
        bool IsBarColorBaseOnClosePrice { get; set; }

        Brush OverrideFillBrush(IRenderableSeries series, int index, IPointMetadata metadata);

        Color GetColor(int index);
    }
}
