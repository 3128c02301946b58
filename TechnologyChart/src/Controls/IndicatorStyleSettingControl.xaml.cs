/*
 * Builds and shows a modal settings dialog for an indicator series. OpenSetting turns each
 * editable parameter into an editor row: an integer row for Interval or a boolean row for
 * IsBarColorBaseOnClosePrice. It adds one color row per line series of the indicator, binds all
 * rows to the item list and shows the dialog. After the dialog closes, the series data is reloaded
 * if an integer parameter was modified. The dialog's button runs the wrapper's
 * restore-default-style command.
 */
using System.Windows.Controls;
using System.Windows;
using System.Collections.Generic;
using TechnologyChart.Model;
using TechnologyChart.DataStruct;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.RenderableSeries;
namespace TechnologyChart.Controls
{
    /// <summary>
    /// IndicatorStyleSettingControl.xaml 的交互逻辑
    /// </summary>
    public partial class IndicatorStyleSettingControl : UserControl
    {
        #region Construct

        private readonly RenderableSeriesViewModelWapperBase wapper;
        public IndicatorStyleSettingControl(RenderableSeriesViewModelWapperBase wapper)
        {
            InitializeComponent();
            this.wapper = wapper;
        }

        #endregion

        #region Function

        internal static void OpenSetting(IndicatorRenderSeriesViewModelWapperBase wapper)
        {
            if (wapper == null)
                return;
            var control = new IndicatorStyleSettingControl(wapper);
            var items = new List<IndicatorSettingProxyItemBase>();
            foreach (var paramter in wapper.GetParameters())
            {
                // A parameter whose value is decimal.MinValue is treated as not applicable and
                // gets no row.
                if (wapper.GetParameter(paramter) == decimal.MinValue) continue;
                IndicatorSettingProxyItemBase item = null;
                switch (paramter)
                {
                    case ParameterTypeEnum.Interval:
                        item = new IndicatorIntParameterSettingProxyItem(wapper, paramter);
                        break;

                    case ParameterTypeEnum.IsBarColorBaseOnClosePrice:
                        item = new IndicatorBoolParameterSettingProxyItem(wapper, paramter);
                        break;

                    // Parameter types without an editor skip to the next parameter, so item is
                    // non-null when its Name is set below.
                    default:
                        continue;
                }
                item.Name = wapper.GetName(paramter);

                items.Add(item);
            }


            // Only LineRenderableSeriesViewModel series get a color row, labelled with their data
            // series name; other series kinds are not editable here.
            foreach (IRenderableSeriesViewModel rsvm in wapper.GetRenderableSeriesViewModels())
            {
                if (rsvm is LineRenderableSeriesViewModel)
                {
                    var colorItem = new IndicatorColorSettingProxyItem(rsvm);
                    colorItem.Name = rsvm.DataSeries.SeriesName;
                    items.Add(colorItem);
                }
            }


            control.PART_ItemsSource.ItemsSource = items;
            // ShowDialog blocks until the dialog closes, so the loop below sees the edited state
            // of every row.
            StaticFunction.GetDialogWindow(string.Empty, control).ShowDialog();
            // Only a modified integer parameter triggers ReloadKDataSeries, and at most once
            // however many changed; boolean and color rows never trigger a reload from here.
            foreach (var item in items)
            {
                var intItem = item as IndicatorIntParameterSettingProxyItem;
                if (intItem != null && intItem.IsModify)
                {
                    wapper.ReloadKDataSeries();
                    return;
                }
            }
           
        }

        /// <summary>
        /// Restores the wrapper's default style through its command; the parameter rows shown in
        /// the dialog are not rebuilt by this.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            wapper.RestoreDefaultStyleCommand.Execute(null);
        }

        #endregion
    }
}
