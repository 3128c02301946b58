using System.Collections.Generic;
using System.Collections.ObjectModel;
using Prism.Mvvm;
using SpreadTechChart.Models;
using SpreadTechChart.Views;

namespace SpreadTechChart.ViewModels
{
    /// <summary>
    /// The spread list beside the chart: one SpreadInfoModel per spread of OrderSpread.ini, in
    /// file order, so a row's index is the index into the chart's OrderSpreadModels. Selecting a
    /// row (its UpdateGrapgh event) makes the view switch the chart and the trade panel to it.
    /// Written from its callers (SpreadInfoView, SpreadTechChartView, SpreadTradePanelViewModel).
    /// </summary>
    public class SpreadInfoViewModel : BindableBase
    {
        public SpreadInfoView View { get; set; }

        public ObservableCollection<SpreadInfoModel> SpreadInfoItemsSource { get; } = new ObservableCollection<SpreadInfoModel>();

        public void Initialize(List<OrderSpreadModel> orderSpreadModels)
        {
            Clear();
            if (orderSpreadModels == null)
                return;
            for (int i = 0; i < orderSpreadModels.Count; i++)
            {
                var spread = orderSpreadModels[i];
                var item = new SpreadInfoModel(i)
                {
                    Section = spread.Section,
                    SpreadName = spread.Name,
                    SpreadSymbol = spread.SpreadSymbol,
                    Formula = spread.DisplayFormula,
                    Active = spread.Active
                };
                item.UpdateGrapgh += OnUpdateGrapgh;
                SpreadInfoItemsSource.Add(item);
            }
        }

        /// <summary>The list keeps no settings of its own; the rows come from OrderSpread.ini.</summary>
        public string GetSettingString()
        {
            return string.Empty;
        }

        public void SetSettingString(string setting)
        {
        }

        public void Dispose()
        {
            Clear();
            View = null;
        }

        private void OnUpdateGrapgh(int index)
        {
            View?.SpreadInfo_UpdateGrapgh(index);
        }

        private void Clear()
        {
            foreach (var item in SpreadInfoItemsSource)
            {
                item.UpdateGrapgh -= OnUpdateGrapgh;
            }
            SpreadInfoItemsSource.Clear();
        }
    }
}
