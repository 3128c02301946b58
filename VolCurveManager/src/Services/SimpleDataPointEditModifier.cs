using SciChart.Charting.ChartModifiers;
using VolCurveManager.ViewModels;
using VolCurveManager.Views;

namespace VolCurveManager.Services
{
    /// <summary>
    /// The curve chart's point-edit modifier. The view hands it itself, its view model and the
    /// widget's hash code when the chart is initialised, and disposes it with the chart; the editing
    /// behaviour itself is absent, so it keeps only that state.
    /// </summary>
    public class SimpleDataPointEditModifier : ChartModifierBase
    {
        public VolatilityCurveGraphView m_objView;
        public VolatilityCurveGraphViewModel m_objViewModel;

        private int m_iHashCode;

        public void SetHashCode(int iHashCode)
        {
            m_iHashCode = iHashCode;
        }

        public void Dispose()
        {
            m_objView = null;
            m_objViewModel = null;
        }
    }
}
