/*
 * Provides a combo box whose items are the LineThicknessTypeEmun values themselves, added once in
 * the constructor.
 */
using System.Windows.Controls;
using System.Windows;
using TechnologyChart.Model;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.RenderableSeries;
using System;
using TechnologyChart.DataStruct;
using System.Diagnostics.CodeAnalysis;

namespace TechnologyChart.Controls
{
    #region ThicknessComboBox

    public partial class ThicknessComboBox : ComboBox
    {
        public ThicknessComboBox()
        {
            InitializeComponent();
            // Enum.GetValues returns the values ordered by their underlying numeric value, which
            // sets the order in the list.
            foreach (var item in Enum.GetValues(typeof(LineThicknessTypeEmun)))
            {
                Items.Add(item);
            }
        }
    }
    #endregion
}
