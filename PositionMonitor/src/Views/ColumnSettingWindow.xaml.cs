using PositionMonitor.DataModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PositionMonitor.Views
{
    /// <summary>
    /// Column settings of the monitor (show/hide, order, bold, alignment) for the row DataGrid or the
    /// column Grid. The values go back to the view through ModifyColumnSetting on OK.
    /// </summary>
    public partial class ColumnSettingWindow : Window
    {
        /// <summary>
        /// The value columns of the grid being set; shared, since the view reads it after the dialog.
        /// </summary>
        public static ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();

        private readonly PositionMonitorView view;
        private readonly object datagrid;

        public ColumnSettingWindow(PositionMonitorView view, object datagrid)
        {
            InitializeComponent();
            this.view = view;
            this.datagrid = datagrid;
            colDatas.Clear();
            if (datagrid is DataGrid dataGrid)
            {
                // The first two columns are fixed; only the value columns are offered.
                for (int i = 2; i < dataGrid.Columns.Count; i++)
                {
                    DataGridColumn col = dataGrid.Columns[i];
                    colDatas.Add(new ColumnData(col.Header?.ToString(), col.Visibility == Visibility.Visible) { DisplayIndex = col.DisplayIndex, Tag = i });
                }
            }
            else if (datagrid is Grid grid)
            {
                foreach (Border border in grid.Children.OfType<Border>().Where(b => Grid.GetColumn(b) == 0 && Grid.GetRow(b) >= 2).OrderBy(b => Grid.GetRow(b)))
                {
                    int row = Grid.GetRow(border);
                    bool shown = row >= grid.RowDefinitions.Count || grid.RowDefinitions[row].Height.Value > 0;
                    colDatas.Add(new ColumnData((border.Child as TextBlock)?.Text, shown) { DisplayIndex = row, Tag = Convert.ToInt32(border.Tag) });
                }
            }
            myDataGrid.ItemsSource = colDatas;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string indexParam = string.Join(",", colDatas.Select(c => c.DisplayIndex));
            if (datagrid is DataGrid dataGrid)
            {
                foreach (ColumnData data in colDatas)
                {
                    view.ModifyColumnSetting(dataGrid, data, 1);
                    view.ModifyColumnSetting(dataGrid, data, 2);
                }
                view.ModifyColumnSetting(dataGrid, indexParam);
            }
            else if (datagrid is Grid grid)
            {
                foreach (ColumnData data in colDatas)
                {
                    view.ModifyColumnSetting(grid, data, 1);
                    view.ModifyColumnSetting(grid, data, 2);
                }
                view.ModifyColumnSetting(grid, indexParam);
            }
            Close();
        }
    }
}
