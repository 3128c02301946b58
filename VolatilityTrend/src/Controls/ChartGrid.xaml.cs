using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Model.DataSeries;
using VolatilityTrend.DataStruct;

namespace VolatilityTrend.Controls
{
    /// <summary>The IV trend chart: one line per series name (Calld, Putd, MonthIV, Month2IV, CrossIV) and yesterday's IV.</summary>
    public partial class ChartGrid : UserControl
    {
        public Dictionary<string, XyDataSeries<DateTime, double>> Lines { get; } = new Dictionary<string, XyDataSeries<DateTime, double>>();
        public double YIV { get; private set; } = double.NaN;

        public ChartGrid()
        {
            InitializeComponent();
        }

        /// <summary>Yesterday's IV of the charted month (already divided by 1e8).</summary>
        public void SetYIV(double dbYIV)
        {
            YIV = dbYIV;
            txtYIV.Text = dbYIV.ToString("F2");
        }
    }
}
