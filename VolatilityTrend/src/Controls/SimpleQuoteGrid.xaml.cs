/*
 * Code-behind of a quote grid whose XAML binds to a get-only TargetData collection. The owner
 * changes the rows in place, because the collection instance never changes.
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
    /// <summary>The target quote rows (yesterday/today IV, HV20).</summary>
    public partial class SimpleQuoteGrid : UserControl
    {
        public ObservableCollection<TargetData> Collection_TargerData { get; } = new ObservableCollection<TargetData>();

        public SimpleQuoteGrid()
        {
            InitializeComponent();
        }
    }
}
