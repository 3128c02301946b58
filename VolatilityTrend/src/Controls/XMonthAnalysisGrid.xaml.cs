/*
 * Code-behind of the cross-month grid. Its rows come from a fixed CrossMonthData collection, and
 * its setting button disables itself and raises SettingClick. The owner turns the button back on
 * through SetbtnMonthEnable(true); nothing in this class does.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Model.DataSeries;
using VolatilityTrend.DataStruct;

namespace VolatilityTrend.Controls
{
    /// <summary>The cross-month grid; its setting button opens the cross-month threshold window and stays disabled while it is open.</summary>
    public partial class XMonthAnalysisGrid : UserControl
    {
        public ObservableCollection<CrossMonthData> Collection_CrossMonthData { get; } = new ObservableCollection<CrossMonthData>();
        public event EventHandler SettingClick;

        public XMonthAnalysisGrid()
        {
            InitializeComponent();
        }

        public void SetbtnMonthEnable(bool bEnable)
        {
            btnMonth.IsEnabled = bEnable;
        }

        private void btnMonth_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled before the event is raised, so a second click cannot raise
            // SettingClick again while the window is open.
            SetbtnMonthEnable(false);
            SettingClick?.Invoke(this, EventArgs.Empty);
        }
    }
}
