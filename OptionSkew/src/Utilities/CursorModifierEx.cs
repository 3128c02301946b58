/*
 * Cursor that keeps only its vertical part. Mouse moves are forwarded with Y pinned to 0. After
 * each move and each surface render, the Y-axis cursor label and the horizontal cursor line are
 * taken off their canvases. Exceptions in both overrides are swallowed.
 */
using System.Linq;
using System.Windows.Shapes;

using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Utility.Mouse;

namespace OptionSkew.Utilities
{
    public class CursorModifierEx : CursorModifier
    {
        //控制游標的行為
        public override void OnParentSurfaceRendered(SciChart.Charting.Utility.SciChartRenderedMessage e)
        {
            try
            {
                base.OnParentSurfaceRendered(e);
                TryToRemoveRedundantParts();
            }
            catch
            { }
        }

        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            try
            {
                //先不顯示Strike的位置
                var args = new ModifierMouseArgs(new System.Windows.Point(e.MousePoint.X, 0), e.MouseButtons, e.Modifier, e.Delta, true, e.Source) { Handled = e.Handled };
                // The args passed on keep only X of the real pointer, with Y at 0 and Handled
                // copied from the incoming args.
                base.OnModifierMouseMove(args);
                TryToRemoveRedundantParts();
            }
            catch { }
        }

        /// <summary>
        /// Runs after the base call in both overrides, so whatever the base has just drawn there is
        /// removed again.
        /// </summary>
        private void TryToRemoveRedundantParts()
        {
            var cursorLabel = GetCursorYAxisLabel();
            if (YAxis.ModifierAxisCanvas.Children.Contains(cursorLabel))
            {
                YAxis.ModifierAxisCanvas.Children.Remove(cursorLabel);
            }

            var cursorLine = GetHorizontalCursorLine();
            if (ModifierSurface.Children.Contains(cursorLine))
            {
                ModifierSurface.Children.Remove(cursorLine);
            }
        }

        private TemplatableControl GetCursorYAxisLabel()
        {
            return YAxis.ModifierAxisCanvas.Children.OfType<TemplatableControl>().FirstOrDefault();
        }

        private Line GetHorizontalCursorLine()
        {
            // The horizontal line is taken to be the first Line whose X1 is 0, that is, one
            // starting at the surface's left edge.
            return ModifierSurface.Children.OfType<Line>().FirstOrDefault(line => line.X1.CompareTo(0) == 0);
        }
    }
}
