/*
 * Exposes the surface through a dependency property that points at itself, so bindings can reach
 * the live SciChartSurface instance once it has loaded.
 */
using SciChart.Charting.Visuals;
using System.Windows;

namespace CandlestickChart.Tools
{
  internal class CandlestickChartSciChartSurface : SciChartSurface
  {
    public SciChartSurface SurfaceItself
    {
      get { return (SciChartSurface)GetValue(SurfaceItselfProperty); }
      set { SetValue(SurfaceItselfProperty, value); }
    }

    public static readonly DependencyProperty SurfaceItselfProperty =
          DependencyProperty.Register("SurfaceItself", typeof(SciChartSurface), typeof(CandlestickChartSciChartSurface), new FrameworkPropertyMetadata(null));

    protected override void OnSciChartSurfaceLoaded()
    {
      // Base load handling runs first, and SurfaceItself stays null until this point.
      base.OnSciChartSurfaceLoaded();
      SurfaceItself = this;
    }
  }

}
