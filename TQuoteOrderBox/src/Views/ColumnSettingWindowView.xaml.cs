/*
 * Lets the user choose which columns of one DataGrid owned by a TQuoteOrderBoxView are shown, and
 * keeps that choice in UserSetting.ini. Each time the window becomes visible, Reset takes a
 * snapshot of the grid's headers and visibility by display position into list_column_order and
 * list_column. On the first showing only, ReloadColumns merges that snapshot with the saved string
 * into colDatas, the rows bound to myDataGrid. Clicking a row or the check-all box restarts a
 * one-second one-shot timer, whose callback saves the list and sends colDatas in a message to the
 * grid's view model. Only the order list grid and tQuoteView.dataGrid_Put map to an ini key and a
 * message name; for any other grid nothing is saved or sent.
 */
using I4Framework;
using Prism.Commands;
using Puzzle.Interfaces.Infrastructure;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;
using TQuoteOrderBox.Views;
using Define = I4Framework.Define;

namespace TQuoteOrderBox.Views
{
    public partial class ColumnSettingWindowView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// One collection per window instance, used as its DataGrid source.
        /// Each ReloadColumns or SetColumnSetting clears it and refills it for its own grid.
        /// </summary>
        public ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for propName when a handler is attached; with none attached it
        /// does nothing.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        private readonly ICommonLogs commonLogs = TQuoteOrderBoxModule.CommonLogs;
        /// <summary>
        /// Owner of UDataGrid; its orderListView.dataGrid and tQuoteView.dataGrid_Put are compared
        /// by reference to UDataGrid to pick which ini key and message name apply.
        /// </summary>
        public TQuoteOrderBoxView parent;
        private DataGrid UDataGrid;
        /// <summary>
        /// Created on the first checkbox click and reused after that; its one-shot delay merges
        /// rapid clicks into one apply.
        /// </summary>
        private Timer changeColumeShowHideTimer;
        /// <summary>
        /// Header text per DisplayIndex slot; an empty string marks a slot with no Template or Text
        /// column header, and every loop that builds colDatas skips such slots.
        /// </summary>
        public List<string> list_column_order = new List<string>();
        /// <summary>
        /// Visible flag per DisplayIndex slot, parallel to list_column_order.
        /// </summary>
        public List<bool> list_column = new List<bool>();
        /// <summary>
        /// One ini file serves both grids; each grid has its own key in the TQuoteOrderBox section.
        /// </summary>
        string m_strFile = Prop.AppRootPath + "UserSetting.ini";
        private bool m_bIsFirstLoad = true; //主要为了第一次弹出窗口时记住列显示属性，由于关闭窗口是调用了Close方法，一直不释放资源。所以弹出窗口都是原来的属性。

        /// <summary>
        /// Binds myDataGrid to colDatas before any rows exist, so later Clear, Add and Insert calls
        /// on the collection show up in the list directly. Any failure during construction is
        /// logged, not thrown, and the window may then be only partly set up.
        /// </summary>
        public ColumnSettingWindowView(TQuoteOrderBoxView p, DataGrid dataGrid)
        {
            try
            {
                InitializeComponent();
                this.parent = p;
                this.UDataGrid = dataGrid;
                this.DataContext = this;
                this.Owner = Application.Current.MainWindow;
                this.Icon = Application.Current.MainWindow.Icon;
                myDataGrid.ItemsSource = colDatas;
                // Reset and the first ReloadColumns run from this handler, so the snapshot is
                // rebuilt every time the window is shown.
                this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(ColumnSetting_IsVisibleChanged);
                //判断如果使用的是黑色皮肤，则显示黑色样式的示意窗口。
                if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
                {
                    this.Style = Func.GetResource("BlackWindow") as Style;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Sizes both lists to the grid's column count, filled with "" and true, so Reset can
        /// assign by DisplayIndex; for example, 5 columns give five empty names and five true
        /// flags.
        /// </summary>
        private void DataInitialize()
        {
            try
            {
                list_column_order.Clear();
                list_column.Clear();
                for (int i = 0; i < UDataGrid.Columns.Count; i++)
                {
                    list_column_order.Add("");
                    list_column.Add(true);
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Rebuilds the snapshot from the live grid. Each Template or Text column with a header
        /// writes its header and visibility into the slot at its DisplayIndex, so list order
        /// follows on-screen order, not declaration order. With parent null the lists keep the
        /// defaults from DataInitialize.
        /// </summary>
        public void Reset()
        {
            try
            {
                DataInitialize();
                if (parent != null)
                {
                    foreach (DataGridColumn dc in UDataGrid.Columns)
                    {
                        if ((dc is DataGridTemplateColumn) || (dc is DataGridTextColumn))
                        {
                            if (dc.Header != null)
                            {
                                // DisplayIndex runs from 0 to Count-1, which fits the lists that
                                // DataInitialize sized to Columns.Count.
                                int columnOrder = dc.DisplayIndex;
                                list_column_order[columnOrder] = dc.Header.ToString();
                                if (dc.Visibility == Visibility.Visible)
                                    list_column[columnOrder] = true;
                                else
                                    list_column[columnOrder] = false;
                            }
                        }
                    }
                }
                // Keeps the check-all box in step with whatever colDatas holds at this point.
                UpdateAllCheckedStatus();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ColumnSetting_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (this.Visibility == Visibility.Visible)
                {
                    Reset();
                    // Later showings skip the file read, so colDatas keeps the rows and checks of
                    // the earlier session while Reset refreshes only the two lists.
                    if (m_bIsFirstLoad)
                    {
                        m_bIsFirstLoad = false;
                        ReloadColumns();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds colDatas from the live grid with visible columns first, in display order, and
        /// hidden ones after them, then saves. count is the insertion point just past the last
        /// visible row; for example, display order A (visible), B (hidden), C (visible) yields A,
        /// C, B.
        /// </summary>
        public void SetColumnSetting()
        {
            try
            {
                Reset();
                colDatas.Clear();

                int count = 0;
                for (int i = 0; i < list_column_order.Count; i++)
                {
                    string name = list_column_order[i];
                    bool call = false;
                    // Guards against list_column being shorter than list_column_order; a missing
                    // flag counts as hidden.
                    if (list_column.Count - 1 >= i)
                        call = list_column[i];

                    if (!string.IsNullOrEmpty(name))
                    {
                        if (!call)
                        {
                            colDatas.Add(new ColumnData(name, call));
                        }

                        else
                        {
                            colDatas.Insert(count, new ColumnData(name, call));
                            count++;
                        }
                    }
                }
                SaveUserColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 降列属性从UserSetting.ini中加载，加载到colDatas中。以此来控制列显示。
        /// </summary>
        private void ReloadColumns()
        {
            try
            {
                // Stays empty when the file is missing or the grid is neither mapped grid, which
                // selects the default branch below.
                string str = "";
                if (File.Exists(m_strFile))
                {
                    if (UDataGrid == parent.orderListView.dataGrid)
                        str = Util.ReadString("TQuoteOrderBox", "TQuoteOrderBox_UserColumnSetting_Order", "", m_strFile);
                    else if (UDataGrid == parent.tQuoteView.dataGrid_Put) //注意：dataGrid_Call已经是原始列索引名了，可能被修改！所以这里用Put！！！！ //PutCall_Modify
                        str = Util.ReadString("TQuoteOrderBox", "TQuoteOrderBox_UserColumnSetting_Call", "", m_strFile);
                }


                string[] items = null;
                if (!string.IsNullOrEmpty(str))
                {
                    items = str.Split(',');
                }

                //配置文件为空表示没有保存用户配置的列属性，这时使用默认列属性。
                if (string.IsNullOrEmpty(str) || items.Count() < list_column_order.Count - 3)
                {
                    // The saved list is also ignored when it has more than three entries fewer
                    // than there are display slots. With 20 slots, 16 items (fewer than 17) fall
                    // back to the grid's current state here, while 17 or more go to the merge
                    // below.
                    colDatas.Clear();
                    for (int i = 0; i < list_column_order.Count; i++)
                    {
                        string name = list_column_order[i];
                        bool call = false;
                        if (list_column.Count - 1 >= i)
                            call = list_column[i];

                        if (!string.IsNullOrEmpty(name))
                        {
                            colDatas.Add(new ColumnData(name, call));
                        }
                    }
                }
                else
                {
                    // Merges in display order: each slot takes the flag of the first saved item
                    // with the same name, otherwise the grid's current visibility. Saved names
                    // with no matching slot are dropped. An item without a colon makes
                    // Split(':')[1] throw; the catch logs it, and colDatas keeps the rows added so
                    // far.
                    colDatas.Clear();
                    for (int i = 0; i < list_column_order.Count; i++)
                    {
                        string name = list_column_order[i];
                        bool call = false;
                        bool find = false;
                        foreach (string item in items)
                        {
                            string column = item.Split(':')[0];
                            // Only the exact text "True", as bool.ToString writes it in
                            // SaveUserColumnSetting, counts as shown.
                            bool isShow = (item.Split(':')[1] == "True");

                            if (name == column)
                            {
                                find = true;
                                colDatas.Add(new ColumnData(column, isShow));

                                break;
                            }
                        }

                        if (!find)
                        {
                            if (list_column.Count - 1 >= i)
                                call = list_column[i];

                            if (!string.IsNullOrEmpty(name))
                            {
                                colDatas.Add(new ColumnData(name, call));
                            }
                        }
                    }
                }

                UpdateAllCheckedStatus();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }



        /// <summary>
        /// Hooks the template's own close button and title bar. The null checks cover templates
        /// that lack these parts. Closing through PART_Close saves before the window closes.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button btnClose = this.GetTemplateChild("PART_Close") as Button;
            if (btnClose != null)
            {
                btnClose.Click += new RoutedEventHandler(btn_close_Click);
            }

            Border bd = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bd != null)
            {
                bd.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            SaveUserColumnSetting();
            this.Close();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Keeps at least one column checked: if no row's Check is set after this click,
                // the clicked box is set back to checked. The check-all update and the delayed
                // apply run in either case.
                CheckBox checkbox = sender as CheckBox;
                {
                    bool bCheck = false;
                    foreach (var v in colDatas)
                    {
                        if (v.Check)
                        {
                            bCheck = true;
                            break;
                        }
                    }

                    if (!bCheck)
                        checkbox.IsChecked = true;
                }

                UpdateAllCheckedStatus();
                StartcCangeColumeShowHideTimer();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void StartcCangeColumeShowHideTimer()
        {
            try
            {
                if (changeColumeShowHideTimer == null)
                {
                    // A System.Threading.Timer with period 0 fires once, 1000 ms after the latest
                    // call. Change resets that delay, so several clicks within a second lead to
                    // one save and one message.
                    changeColumeShowHideTimer = new Timer(new TimerCallback(DoChangeColumnShowHide), null, 1000, 0);
                }
                else
                {
                    changeColumeShowHideTimer.Change(1000, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread when the timer fires. It saves first and then sends
        /// colDatas. Adding the parent's hash code makes the message name differ for each
        /// TQuoteOrderBoxView instance.
        /// </summary>
        private void DoChangeColumnShowHide(Object state)
        {
            try
            {
                SaveUserColumnSetting();
                if (UDataGrid == parent.orderListView.dataGrid)
                    //委托单datagrid向自己的viewmodel发消息
                    Func.SendMessage(this, Define.MessageType.TQuoteOrderBox, colDatas, "TQuoteOrderBox_ChangeColumnShowHide_Order" + parent.GetHashCode());
                else if (UDataGrid == parent.tQuoteView.dataGrid_Put) //同上。
                    //报价datagrid向自己的viewmodel发消息
                    Func.SendMessage(this, Define.MessageType.TQuoteOrderBox, colDatas, "TQuoteOrderBox_ChangeColumnShowHide_Call" + parent.GetHashCode());
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// 恢复默认列显示 / 关闭
        /// </summary>
        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reads the action from the sender's Tag, so buttons and checkboxes share this
                // handler. A sender of another type leaves tag empty and takes the reset path; a
                // null Tag throws and is logged.
                string tag = "";
                if (sender is Button)
                {
                    tag = ((Button)sender).Tag.ToString();
                }
                else if (sender is CheckBox)
                {
                    tag = ((CheckBox)sender).Tag.ToString();
                }

                TQuoteOrderBoxView tQuoteOrderBoxView = this.parent;
                // Tag "1" only shows the restart notice. Any other tag asks the grid's view model
                // to restore the default columns, shows a notice and closes this window.
                if (tag == "1")
                {
                    new DialogWindow(false)
                    {
                        Owner = Application.Current.MainWindow,
                        txtBlock1 = { Text = Func.GetResource("NewOrderBox.k513", "重启软件后生效!").ToString().Replace("\\n", "\r\n") },
                        btn_no = { Visibility = Visibility.Hidden },
                    }.ShowDialog();
                }
                else
                {
                    if (UDataGrid == tQuoteOrderBoxView.orderListView.dataGrid)
                        Func.SendMessage(this, Define.MessageType.TQuoteOrderBox, null, "TQuoteOrderBox_ResetToDefault_Order");
                    else if (UDataGrid == tQuoteOrderBoxView.tQuoteView.dataGrid_Put) //PutCall_Modify 因为check用的Call所以，不能用dataGrid_Call 因为已经修改为Call_DataGridX了！
                        Func.SendMessage(this, Define.MessageType.TQuoteOrderBox, null, "TQuoteOrderBox_ResetToDefault_Call");

                    new DialogWindow(false)
                    {
                        Owner = Application.Current.MainWindow,
                        txtBlock1 = { Text = Func.GetResource("NewOrderBox.k514", "重启软件后整数 / 小数设定生效!").ToString().Replace("\\n", "\r\n") },
                        btn_no = { Visibility = Visibility.Hidden },
                    }.ShowDialog();

                    this.Close();
                }

            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Writes colDatas in its current row order as Name:Check pairs joined by commas, for
        /// example "Price:True,Qty:False". ReloadColumns splits this format on ',' and ':'. A grid
        /// that is neither mapped grid writes nothing.
        /// </summary>
        private void SaveUserColumnSetting()
        {
            try
            {
                List<string> list = new List<string>();
                foreach (var v in colDatas)
                {
                    list.Add(string.Format("{0}:{1}", v.Name, v.Check));
                }
                if (UDataGrid == parent.orderListView.dataGrid)
                    Util.WriteString("TQuoteOrderBox", "TQuoteOrderBox_UserColumnSetting_Order", string.Join(",", list), m_strFile);
                else if (UDataGrid == parent.tQuoteView.dataGrid_Put)//PutCall_Modify 因为check用的Call所以，不能用dataGrid_Call，
                    Util.WriteString("TQuoteOrderBox", "TQuoteOrderBox_UserColumnSetting_Call", string.Join(",", list), m_strFile);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies the check-all box to every row; an unchecked or indeterminate state clears all
        /// rows. Unlike CheckBox_Click, this path can leave no column checked.
        /// </summary>
        private void checkBox_all_Click(object sender, RoutedEventArgs e)
        {
            var chkAll = sender as CheckBox;

            if (chkAll.IsChecked == true)
            {
                for (int i = 0; i < colDatas.Count; i++)
                {
                    colDatas[i].Check = true;
                }
            }
            else
            {
                for (int i = 0; i < colDatas.Count; i++)
                {
                    colDatas[i].Check = false;
                }
            }

            StartcCangeColumeShowHideTimer();
        }

        /// <summary>
        /// Sets the three-state check-all box: checked when every row is checked, unchecked when
        /// none is, and indeterminate (null) for a mix. An empty colDatas counts as all checked.
        /// </summary>
        private void UpdateAllCheckedStatus()
        {
            bool bAll = true;
            bool bAllClear = true;

            foreach (var v in colDatas)
            {
                if (!v.Check)
                    bAll = false;
                if (v.Check)
                    bAllClear = false;
            }

            if (bAll)
            {
                checkBox_all.IsChecked = true;
            }
            else if (bAllClear)
            {
                checkBox_all.IsChecked = false;
            }
            else
            {
                checkBox_all.IsChecked = null;
            }
        }
    }


    /// <summary>
    /// One row of the column list: the header Name and its shown flag Check. Each raises
    /// PropertyChanged only when the value actually changes.
    /// </summary>
    public class ColumnData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        public ColumnData(string name, bool call)
        {
            this._Name = name;
            this._Check = call;
        }

        /// <summary>
        /// Always reads as empty and ignores writes.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
            set { }
        }

        private bool _Check;
        public bool Check
        {
            get { return _Check; }
            set
            {
                if (_Check == value)
                    return;
                _Check = value;
                Notify("Check");
            }
        }

        private string _Name;
        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name == value)
                    return;
                _Name = value;
                Notify("Name");
            }
        }
    }
}
