/*
 * Code-behind of the per-month threshold editor. Its XAML binds to a fixed collection of
 * MonthSettingData rows; OK hides the control and then tells the owner through Confirm.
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
    /// <summary>The per-month CallD/PutD threshold editor; OK hides it and raises Confirm.</summary>
    public partial class MonthSettingWindow : UserControl
    {
        /// <summary>
        /// The collection is get-only and never replaced, so callers fill or clear it in place and
        /// the binding keeps seeing the same instance.
        /// </summary>
        public ObservableCollection<MonthSettingData> Collection_MonthSettingData { get; } = new ObservableCollection<MonthSettingData>();
        public event EventHandler Confirm;

        public MonthSettingWindow()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
            Confirm?.Invoke(this, EventArgs.Empty);
        }
    }
}
