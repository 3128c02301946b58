/*
 * Shows a modal style editor for a line series. The private constructor means instances come only
 * from OpenSetting, which makes the dialog's DataContext the given wrapper and blocks until the
 * dialog closes. A null wrapper opens nothing.
 */
using System.Windows.Controls;
using System.Windows;
using TechnologyChart.Model;
using TechnologyChart.DataStruct;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.RenderableSeries;

namespace TechnologyChart.Controls
{
    /// <summary>
    /// LineRenderableSeriesStyleSettingControl.xaml 的交互逻辑
    /// </summary>
    public partial class LineRenderableSeriesStyleSettingControl : UserControl
    {
        #region Construct
        private LineRenderableSeriesStyleSettingControl()
        {
            InitializeComponent();
        }
        #endregion

        #region Variables

        private LineRenderableSeriesViewModelWapper wapper;

        #endregion

        #region Functions
        internal static void OpenSetting(LineRenderableSeriesViewModelWapper wapper)
        {
            if (wapper == null)
                return;
            var control = new LineRenderableSeriesStyleSettingControl();
            control.wapper = wapper;

            // Nothing is read back after ShowDialog returns, so edits take effect only through
            // what the dialog content does with this DataContext.
            control.DataContext = wapper;
            StaticFunction.GetDialogWindow(string.Empty, control).ShowDialog();
        }
        #endregion
    }
}
