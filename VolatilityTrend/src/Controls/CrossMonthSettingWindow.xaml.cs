/*
 * Code-behind of the threshold editor for pairs of months. The XAML binds its rows to the get-only
 * collection, and pressing OK hides the control and raises Confirm so the owner can read the
 * edited rows.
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
    /// <summary>The per-month-pair IV threshold editor; OK hides it and raises Confirm.</summary>
    public partial class CrossMonthSettingWindow : UserControl
    {
        public ObservableCollection<CrossMonthSettingData> Collection_CrossMonthSettingData { get; } = new ObservableCollection<CrossMonthSettingData>();
        public event EventHandler Confirm;

        public CrossMonthSettingWindow()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The control is hidden before Confirm is raised, so a handler that shows it again is
            // not undone afterwards.
            Visibility = Visibility.Hidden;
            Confirm?.Invoke(this, EventArgs.Empty);
        }
    }
}
