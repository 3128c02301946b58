using System;
using System.Windows.Controls;
using System.Windows.Threading;
using I4Framework;
using static I4Framework.Define;

namespace Order
{
    /// <summary>
    /// The closed-positions grid the hub fills (ToggleButtons.AccountUpdateQueue stores the trade API's closed positions in
    /// Common.closedPositionDatas and sends "OrderManager_RefreshClosedPositionData"); the column chooser reads
    /// its columns.
    /// </summary>
    public partial class ClosedPosition : UserControl
    {
        public ClosedPosition()
        {
            InitializeComponent();
            myDataGrid.ItemsSource = Common.closedPositionDatas;
            Func.RegisterMessage(this, "OrderManager_RefreshClosedPositionData", false);
        }

        /// <summary>Shows the columns the column chooser (ColumnSettingWindow) left checked, matched by header.</summary>
        public void ModifyColumnSetting()
        {
            foreach (DataGridColumn col in myDataGrid.Columns)
            {
                foreach (var item in ColumnSettingWindow.colDatas)
                {
                    if (col.Header != null && col.Header.ToString() == item.Name)
                    {
                        col.Visibility = item.Check ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                        break;
                    }
                }
            }
        }

        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group != null && Group.ToString() == "OrderManager_RefreshClosedPositionData")
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => myDataGrid.Items.Refresh()));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }

    /// <summary>The orders of one "BrokerID-Account" (UserControl2's test button opens it in a window).</summary>
    public class OrderReport : UserControl
    {
        public OrderReport(string brokerAccount)
        {
            var view = new System.Windows.Data.ListCollectionView(Common.list_all_report);
            view.Filter = item => item is ReportData report && report.BrokerID + "-" + report.Account == brokerAccount;
            Content = new DataGrid { ItemsSource = view, IsReadOnly = true };
        }
    }
}
