using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Model.DataSeries;
using VolatilityTrend.DataStruct;

namespace VolatilityTrend.Controls
{
    /// <summary>The single-month grid: one MonthData row per contract month; the selected row is the charted month.</summary>
    public partial class MonthAnalysisGrid : UserControl
    {
        public ObservableCollection<MonthData> Collection_MonthData { get; } = new ObservableCollection<MonthData>();

        public MonthAnalysisGrid()
        {
            InitializeComponent();
        }
    }
}
