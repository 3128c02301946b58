/*
 * Lets the user choose which columns of a given DataGrid are visible. The choice is stored in the
 * user settings file under OrderTicket/ColumnVisible as comma-separated 1s and 0s, and a
 * ColumnVisible_Change message is sent so the grid's owner can apply it. Reset copies each
 * template or text column's header and current visibility into two parallel lists. ReloadColumns
 * turns those lists into ColumnData rows for the window's own grid, flagging one row index with
 * IsHide "1" for certain group order types. The constructor runs Reset before ReloadColumns, and
 * Reset runs again whenever the window becomes visible.
 */
using I4Framework;
using Puzzle.Predefine.Domains.Services.Order;
using TCoreAPI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace OrderTicket.Views
{
    /// <summary>
    /// DataGridColumnsView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DataGridColumnsView : Window
    {
        private DataGrid m_objGrid;
        /// <summary>
        /// Rows bound to myDataGrid, rebuilt by ReloadColumns.
        /// </summary>
        private ObservableCollection<ColumnData> m_arrColumnData = new ObservableCollection<ColumnData>();
        /// <summary>
        /// Parallel lists: entry i of each describes the i-th template or text column of m_objGrid.
        /// Other column kinds are skipped, so these indexes can differ from the grid's own column
        /// indexes.
        /// </summary>
        private List<string> m_arrColumnOrder = new List<string>();
        private List<bool> m_arrColumn = new List<bool>();
        public TradingAccount m_tradingAccount;

        public DataGridColumnsView(DataGrid objGrid, TradingAccount tradingAccount)
        {
            InitializeComponent();

            // Headers and visibility come from this grid; the trading account decides which row
            // gets flagged.
            this.m_objGrid = objGrid;
            this.m_tradingAccount = tradingAccount;
            this.Icon = Application.Current.MainWindow.Icon;

            this.myDataGrid.ItemsSource = m_arrColumnData;

            this.IsVisibleChanged += ColumnSettingWindow_IsVisibleChanged;

            // Reset has to fill the header and visibility lists before ReloadColumns reads them.
            Reset();

            // When the application resource setting is "Dark", the window takes the "BlackWindow"
            // style.
            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }

            ReloadColumns();

        }
        public void Reset()
        {
            try
            {
                m_arrColumnOrder.Clear();
                m_arrColumn.Clear();
                foreach (DataGridColumn objColumn in m_objGrid.Columns)
                {
                    if (objColumn is DataGridTemplateColumn || objColumn is DataGridTextColumn)
                    {
                        m_arrColumnOrder.Add(objColumn.Header.ToString());
                        
                        if (objColumn.Visibility == Visibility.Visible)
                        {
                            m_arrColumn.Add(true);
                        }
                        else
                        {
                            m_arrColumn.Add(false);
                        }
                    }
                }
                // Listeners are notified every time the lists are refreshed, even when nothing
                // changed.
                Func.SendMessage(this, Define.MessageType.ColumnVisible_Change, null, "OrderTicket_ColumnVisible");
            }
            catch (Exception ex)
            {
                OrderTicketModule.CommonLogs.Error(this, ex);
            }
        }

        private void ColumnSettingWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // The event fires on both show and hide; the snapshot is retaken only when the
                // window is shown.
                if (this.Visibility == Visibility.Visible)
                {
                    Reset();
                }
            }
            catch (Exception ex)
            {
                OrderTicketModule.CommonLogs.Error(this, ex);
            }
        }

        public void ReloadColumns()
        {
            try
            {
                this.m_arrColumnData.Clear();
                for (int i = 0; i < m_arrColumnOrder.Count; i++)
                {
                    ColumnData objITSQuote = new ColumnData(this.m_arrColumnOrder[i], this.m_arrColumn[i]);
                    m_arrColumnData.Add(objITSQuote);
                    objITSQuote.IsHide = "0";

                    // Only group accounts get a flagged row: index 4 in 숫자승수 mode, and index 5 in
                    // 같은숫자배분공유 or 비율배분공유 mode, counted in the order of the parallel lists.
                    if (m_tradingAccount != null && m_tradingAccount.AccountGroupType == AccountGroupType.Group)
                    {
                        if (m_tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.숫자승수)
                        {
                            if (i == 4)
                            {
                                objITSQuote.IsHide = "1";
                            }
                        }
                        else if (m_tradingAccount.GrpAcctOrdType != GrpAcctOrdTypeType.단일주문 &&
                            (m_tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.같은숫자배분공유 || m_tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.비율배분공유))
                        {
                            if (i == 5)
                            {
                                objITSQuote.IsHide = "1";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                OrderTicketModule.CommonLogs.Error(this, ex);
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;
                // bAllFalse ends up true when at least one row is still visible.
                bool bAllFalse = false;

                foreach (ColumnData objData in this.m_arrColumnData)
                {
                    if (objData.Visible)
                    {
                        bAllFalse = true;
                        break;
                    }
                }

                // If the click left no visible row, the clicked box is checked again and nothing
                // is saved, so at least one column stays selected.
                if (bAllFalse == false)
                {
                    cb.IsChecked = true;
                    return;
                }

                List<int> listVisibility = new List<int>();
                // Stored values are read first so that flagged rows can keep the entry they had
                // before.
                string[] arrUserHideSetting = Util.ReadString("OrderTicket", "ColumnVisible", "", OrderTicketView.user_setting_file, "utf-8", 1024).Split(',');

                foreach (ColumnData objData in this.m_arrColumnData)
                {
                    // IndexOf gives the row's position, which matches the same index in the stored
                    // list.
                    int item = this.m_arrColumnData.IndexOf(objData);

                    // Flagged rows keep their stored entry at the same index, or 1 when it is
                    // missing or not a number; other rows write 1 if visible and 0 if not. For
                    // example, stored "1,1,1,1,0,1" with row 4 flagged and row 2 unchecked gives
                    // "1,1,0,1,0,1".
                    if (objData.IsHide == "1")
                    {
                        if (item < arrUserHideSetting.Length)
                        {
                            int iLimmit;
                            if (int.TryParse(arrUserHideSetting[item], out iLimmit))
                            {
                                listVisibility.Add(iLimmit);
                            }
                            else
                            {
                                listVisibility.Add(1);
                            }
                        }
                        else
                        {
                            listVisibility.Add(1);
                        }
                    }
                    else if (objData.Visible)
                    {
                        listVisibility.Add(1);
                    }
                    else
                    {
                        listVisibility.Add(0);
                    }
                }

                Util.WriteString("OrderTicket", "ColumnVisible", string.Join(",", (listVisibility)), OrderTicketView.user_setting_file, "utf-8");
                Func.SendMessage(this, Define.MessageType.ColumnVisible_Change, null, "OrderTicket_ColumnVisible");
            }
            catch (Exception ex)
            {
                OrderTicketModule.CommonLogs.Error(this, ex);
            }
        }

        public override void OnApplyTemplate()
        {
            try
            {
                // Close and title-bar handlers are attached only when the template provides
                // PART_Close and PART_TITLEBAR.
                Button btnClose = this.GetTemplateChild("PART_Close") as Button;
                if (btnClose != null)
                {
                    btnClose.Click += Close_Click;
                }

                Border padBorder = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (padBorder != null)
                {
                    padBorder.MouseLeftButtonDown += Border_MouseLeftButtonDown;
                }
            }
            catch (Exception ex)
            {
                OrderTicketModule.CommonLogs.Error(this, ex);
            }
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Writes a "1" for every entry in m_objGrid.Columns, counting all column kinds.
                List<string> listOrderQtyDefaultWidths = new List<string>();

                for (int i = 0; i < m_objGrid.Columns.Count; i++)
                {
                    listOrderQtyDefaultWidths.Add("1");
                }

                Util.WriteString("OrderTicket", "ColumnVisible", string.Join(",", (listOrderQtyDefaultWidths)), OrderTicketView.user_setting_file, "utf-8");
                Func.SendMessage(this, Define.MessageType.ColumnVisible_Change, null, "OrderTicket_ColumnVisible");

                // The stored column order is cleared as well and announced with its own tag.
                Util.WriteString("OrderTicket", "ColumnOrder", "", OrderTicketView.user_setting_file, "utf-8");
                Func.SendMessage(this, Define.MessageType.ColumnVisible_Change, null, "OrderTicket_ColumnOrder");

                foreach (ColumnData objData in this.m_arrColumnData)
                {
                    // The window's rows are marked visible after the settings are written, so they
                    // match the saved state before the window closes.
                    objData.Visible = true;
                }

                this.Close();
            }
            catch (Exception ex)
            {
                OrderTicketModule.CommonLogs.Error(this, ex);
            }
        }
    }

    /// <summary>
    /// Row for one column: its header name, whether it is checked visible, and IsHide, which is "1"
    /// for rows whose stored value CheckBox_Click preserves and "0" otherwise.
    /// </summary>
    public class ColumnData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private bool _Visible;
        public bool Visible
        {
            get { return this._Visible; }
            set
            {
                if (this._Visible == value)
                {
                    return;
                }
                this._Visible = value;
                this.Notify("Visible");
            }
        }

        private string _Name;
        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                if (this._Name == value)
                {
                    return;
                }
                this._Name = value;
                this.Notify("Name");
            }
        }

        private string _IsHide = "0";
        public string IsHide
        {
            get { return this._IsHide; }
            set
            {
                if (this._IsHide == value)
                {
                    return;
                }
                this._IsHide = value;
                this.Notify("IsHide");
            }
        }

        /// <summary>
        /// Sets the fields directly, so construction raises no notifications.
        /// </summary>
        public ColumnData(string strName, bool bVisible)
        {
            this._Name = strName;
            this._Visible = bVisible;
        }

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

    }
}
