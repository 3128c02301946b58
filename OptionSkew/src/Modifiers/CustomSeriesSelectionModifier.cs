/*
 * Extends SciChart's series selection so that one click can select or clear every series. A
 * mouse-up from the master surface uses the default hit-test selection unless SelectedAll is set.
 * A mouse-up relayed from another surface clears the selection, and any exception during handling
 * is swallowed.
 */
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;

namespace OptionSkew.Modifiers
{
    public class CustomSeriesSelectionModifier : SeriesSelectionModifier
    {
        public bool SelectedAll { get; set; }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            try
            {
                if (e.IsMaster)
                {
                    if (SelectedAll)
                    {
                        OnModifierMouseUpWhenSelectedAll(e);
                    }
                    else
                    {
                        base.OnModifierMouseUp(e);
                    }
                }
                else
                {
                    base.DeselectAll();
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Works as a toggle. If any series is already selected, the click clears them all.
        /// Otherwise the base hit test runs, and if it selected even one series, every series on
        /// the surface is marked selected. A click that hits nothing leaves them all unselected.
        /// </summary>
        private void OnModifierMouseUpWhenSelectedAll(ModifierMouseArgs e)
        {
            foreach (var renderSeries in ParentSurface.RenderableSeries)
            {
                if (renderSeries.IsSelected)
                {
                    base.DeselectAll();
                    return;
                }
            }
            base.OnModifierMouseUp(e);
            bool bSelected = false;
            foreach (var renderSeries in ParentSurface.RenderableSeries)
            {
                if (renderSeries.IsSelected)
                {
                    bSelected = true;
                    break;
                }
            }
            if (bSelected)
            {
                foreach (var renderSeries in ParentSurface.RenderableSeries)
                {
                    renderSeries.IsSelected = true;
                }
            }
        }
    }
}
