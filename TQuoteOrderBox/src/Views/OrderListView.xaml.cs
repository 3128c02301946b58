/*
 * Code-behind for a user control that lists order rows in a data grid bound to the view model's
 * orderListDatas collection, and links that view model back to this view. The constructor reads
 * the view model from DataContext, so it depends on the XAML having set it before
 * InitializeComponent returns. Context-menu items either auto-fit the text columns or open a modal
 * column-setting window, and a header check box checks or clears every row. Mouse-wheel handlers
 * swallow wheel input.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TQuoteOrderBox.ViewModels;

namespace TQuoteOrderBox.Views
{
    /// <summary>
    /// OrderListView.xaml 的互動邏輯
    /// </summary>
    public partial class OrderListView : UserControl
    {
        public TQuoteOrderBoxView parent;
        public OrderListViewModel viewModel;
        public System.Threading.SynchronizationContext sync;
        public ColumnSettingWindowView win = null;

        public OrderListView()
        {
            InitializeComponent();
            // Keeps the SynchronizationContext of the constructing thread in a public field so
            // other code can post work back to this thread.
            sync = System.Threading.SynchronizationContext.Current;
            // If DataContext is not an OrderListViewModel, viewModel is null and the next line
            // throws.
            this.viewModel = this.DataContext as OrderListViewModel;
            viewModel.view = this;
            this.dataGrid.ItemsSource = viewModel.orderListDatas;
        }

        private void IntegerUpDown_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Handling the tunnelling preview event stops the wheel from reaching the control, so
            // scrolling over it cannot change its value.
            e.Handled = true;
        }

        private void ComboBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A Tag that is not an integer throws and is logged below, and numbers other than
                // 1 and 2 do nothing.
                int tag = int.Parse((sender as MenuItem).Tag.ToString());
                switch (tag)
                {
                    case 1:
                        foreach (DataGridColumn column in dataGrid.Columns)
                        {
                            // Only text columns are resized; other column kinds keep their widths.
                            DataGridTextColumn col = column as DataGridTextColumn;
                            if (col != null)
                            {
                                // Assigning width 1 first forces a real change, so the following
                                // Auto assignment makes the column measure its current contents
                                // again.
                                col.Width = new DataGridLength(1);
                                col.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                            }
                        }
                        break;
                    case 2:
                        // A new window is built only when none exists or the old one is no longer
                        // loaded, for example after it was closed; otherwise the same window is
                        // reused and only its parent is refreshed.
                        if(win == null || !win.IsLoaded)
                        {
                            win = new ColumnSettingWindowView(parent, this.dataGrid);
                        }
                        else
                        {
                            win.parent = parent;
                        }
                        var window = Window.GetWindow(this);
                        win.Owner = window;
                        // ShowDialog blocks until the column window closes.
                        win.ShowDialog();
                        break;
                }
            }
            catch (Exception ex)
            {
                TQuoteOrderBoxModule.CommonLogs.Error(this, ex);
            }
        }
        private void checkBox_all_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsChecked is nullable, so an indeterminate state clears every row, just like
                // unchecked.
                if ((sender as CheckBox).IsChecked == true)
                {
                    foreach (OrderListData orderData in viewModel.orderListDatas)
                    {
                        orderData.IsChecked = true;
                    }
                }
                else
                {
                    foreach (OrderListData orderData in viewModel.orderListDatas)
                    {
                        orderData.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                TQuoteOrderBoxModule.CommonLogs.Error(this, ex);
            }
        }
    }
}
