/*
 * Lets the user choose which columns of a data grid from the parent view are shown. On the first
 * showing it records the grid's columns by display position into two parallel lists of header text
 * and visibility. It then builds the shared colDatas list from that record, or from a
 * comma-separated "name:True/False" string read from UserSetting.ini under a key chosen by which
 * of the parent's four grids was passed in. Checkbox clicks restart a one-shot one-second timer,
 * whose callback writes the list back to the same key and publishes it as an event-aggregator
 * message. The select-all checkbox is kept as checked, unchecked or indeterminate to match the
 * rows.
 */
using I4Framework;
using Prism.Commands;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Puzzle.Interfaces.Infrastructure;
using System.Threading;
using static I4Framework.Define;
using TCoreAPI;


namespace DeltaSpiritLevel.Views
{
    /// <summary>

    /// ColumnSettingWindow.xaml 的交互逻辑

    /// </summary>

    public partial class ColumnSettingWindow : Window, INotifyPropertyChanged
    {

        #region 事件

        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        #region Fields



        /// <summary>
        /// The owning view, whose four grid fields are compared by reference with UDataGrid to pick
        /// the INI key and the message name. Reset tolerates null, but ReloadColumns,
        /// SaveUserColumnSetting and the timer callback read its fields directly, so it must be set
        /// before the window is shown or edited.
        /// </summary>
        public DeltaSpiritLevelView parent = null;

        /// <summary>
        /// The grid being configured. If it is none of the parent's four grids, no key is read or
        /// written and no message is sent.
        /// </summary>
        private DataGrid UDataGrid = null;

        private readonly ICommonLogs commonLogs = DeltaSpiritLevelModule.CommonLogs;

        /// <summary>
        /// Created on the first checkbox change. Later changes push its due time back to one
        /// second, so a burst of clicks ends in a single save and publish.
        /// </summary>
        System.Threading.Timer changeColumeShowHideTimer = null;

        /// <summary>
        /// The DataContext is this window, so XAML bindings resolve against it. The grid shows the
        /// static colDatas. Owner and icon come from Application.Current.MainWindow, which must
        /// exist. Any exception is logged and swallowed, which can leave the window only partly
        /// initialized.
        /// </summary>
        public ColumnSettingWindow(DeltaSpiritLevelView p, DataGrid dataGrid)
        {
            try
            {
                InitializeComponent();
                parent = p;

                UDataGrid = dataGrid;
                this.DataContext = this;

                this.Owner = Application.Current.MainWindow;
                this.Icon = Application.Current.MainWindow.Icon;
                myDataGrid.ItemsSource = colDatas;
                // Showing the window is what triggers Reset and the one-time load from file.
                this.IsVisibleChanged += ColumnSetting_IsVisibleChanged;
                //主题切换
                if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
                {
                    // The dark style is applied only when the app-wide resource property is
                    // exactly "Dark".
                    this.Style = Func.GetResource("BlackWindow", null) as Style;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        //栏位顺序
        public List<string> list_column_order = new List<string>();

        //栏位是否启用
        public List<bool> list_column = new List<bool>();

        /// <summary>
        /// Static, so every instance of this window binds and edits the same collection. Each Clear
        /// here replaces whatever another instance put in it.
        /// </summary>
        public static ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();
        /// <summary>
        /// This one path is used both for reading saved choices and for writing them.
        /// </summary>
        private string m_strFile = Prop.AppRootPath + "UserSetting.ini";

        /// <summary>
        /// Makes ReloadColumns read the file only on the first showing. Later showings only refresh
        /// the record, so colDatas keeps the user's edits.
        /// </summary>
        private bool m_bIsFirstLoad = true;



        #endregion End Fields

        #region Methods
        /// <summary>
        /// Sizes both lists to the grid's column count so that Reset can write by DisplayIndex
        /// without range errors. For example, five columns give five "" names and five true flags.
        /// Slots left at "" are skipped by every later builder.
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
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Rebuilds the record from the live grid. Only template and text columns with a header are
        /// recorded, and others stay "" and are dropped later. The name is Header.ToString(), so
        /// matching against saved names depends on that exact text. With a null parent, the lists
        /// stay at their defaults. The select-all box is then refreshed from colDatas, not from the
        /// new record.
        /// </summary>
        public void Reset()
        {
            try
            {
                DataInitialize();
                if (parent != null)
                {
                    foreach (DataGridColumn column in UDataGrid.Columns)
                    {
                        if (column is DataGridTemplateColumn || column is DataGridTextColumn)
                        {
                            if (column.Header != null)
                            {
                                // DisplayIndex runs from 0 to Count-1, so it fits the lists sized
                                // by DataInitialize. Visual order, not declaration order, decides
                                // the position.
                                int index = column.DisplayIndex;
                                list_column_order[index] = column.Header.ToString();
                                if (column.Visibility == Visibility.Visible)
                                {
                                    list_column[index] = true;
                                }
                                else
                                {
                                    list_column[index] = false;
                                }
                            }
                        }
                    }
                }
                UpdateAllCheckedStatus();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Fires on both showing and hiding. It only acts when the window is Visible, so hiding
        /// does nothing.
        /// </summary>
        private void ColumnSetting_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (this.Visibility == Visibility.Visible)
                {
                    Reset();
                    if (m_bIsFirstLoad)
                    {
                        m_bIsFirstLoad = false;
                        ReloadColumns();
                    }
                }
            }

            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the list with visible columns first in display order and hidden ones after,
        /// then saves it. Example: A visible, B hidden, C visible. A is inserted at 0, so OpenIndex
        /// becomes 1. B is appended, giving A,B. C is inserted at 1, giving A,C,B.
        /// </summary>
        public void SetColumnSetting()
        {
            try
            {
                Reset();
                colDatas.Clear();
                int OpenIndex = 0;

                for (int i = 0; i < list_column_order.Count; i++)
                {
                    string col = list_column_order[i];
                    bool check = false;
                    // After DataInitialize both lists have the same length, so this guard normally
                    // passes. Otherwise the flag defaults to unchecked.
                    if (list_column.Count - 1 >= i)
                    {
                        check = list_column[i];
                    }

                    if (!string.IsNullOrEmpty(col))
                    {
                        if (!check)
                        {
                            colDatas.Add(new ColumnData(col, check));
                        }
                        else
                        {
                            colDatas.Insert(OpenIndex, new ColumnData(col, check));
                            OpenIndex += 1;
                        }
                    }
                }
                SaveUserColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }



        /// <summary>
        /// Reads the saved string for this grid and merges it with the record. The list follows the
        /// grid's display order, not the saved order. Each column takes its state from the first
        /// saved entry with the same name, or from its current visibility if none matches. Saved
        /// names absent from the grid are ignored.
        /// </summary>
        private void ReloadColumns()
        {
            try
            {
                string columnsSetting = "";
                if (System.IO.File.Exists(m_strFile))
                {
                    if (UDataGrid == parent.dataGrid_PL)
                    {
                        columnsSetting = Util.ReadString("DeltaSpiritLevel", "DeltaSpiritLevel_UserColumnSetting_PL", "", m_strFile, "utf-8", 1024);
                    }

                    else if (UDataGrid == parent.dataGrid_greeks)
                    {
                        columnsSetting = Util.ReadString("DeltaSpiritLevel", "DeltaSpiritLevel_UserColumnSetting_Greeks", "", m_strFile, "utf-8", 1024);
                    }
                    else if (UDataGrid == parent.dataGrid_underlying)
                    {
                        columnsSetting = Util.ReadString("DeltaSpiritLevel", "DeltaSpiritLevel_UserColumnSetting_Underlying", "", m_strFile, "utf-8", 1024);
                    }
                    else if (UDataGrid == parent.dataGrid_Call)
                    {
                        columnsSetting = Util.ReadString("DeltaSpiritLevel", "DeltaSpiritLevel_UserColumnSetting_Call", "", m_strFile, "utf-8", 1024);
                    }
                }
                string[] cols = null;
                if (!string.IsNullOrEmpty(columnsSetting))
                {
                    cols = columnsSetting.Split(',');
                }

                // The check short-circuits, so cols is never null when counted. The saved data is
                // rejected when it has fewer entries than the record length minus 3, and empty
                // slots count toward that length. With 10 slots, 6 saved entries give 6 < 7, so
                // the record is used instead. 7 saved entries are accepted.
                if (string.IsNullOrEmpty(columnsSetting) || cols.Count() < list_column_order.Count - 3)
                {
                    // Fallback: the list mirrors the grid's current visibility in display order.
                    colDatas.Clear();

                    for (int i = 0; i < list_column_order.Count; i++)
                    {
                        string col = list_column_order[i];
                        bool check = false;
                        if (list_column.Count - 1 >= i)
                        {
                            check = list_column[i];
                        }

                        if (!string.IsNullOrEmpty(col))
                        {
                            colDatas.Add(new ColumnData(col, check));
                        }
                    }
                }
                else
                {

                    colDatas.Clear();
                    for (int i = 0; i < list_column_order.Count; i++)
                    {
                        string col = list_column_order[i];
                        bool check = false;
                        bool have_user_setting = false;

                        foreach (string itm in cols)
                        {
                            // An entry without ':' makes the [1] index throw. That exception is
                            // caught below and logged, leaving colDatas only partly filled.
                            string name = itm.Split(':')[0];
                            // Only the exact text "True", as bool.ToString writes it in
                            // SaveUserColumnSetting, means checked. Any other value means
                            // unchecked.
                            bool c = (itm.Split(':')[1]) == "True" ? true : false;

                            if (col == name)
                            {
                                have_user_setting = true;
                                colDatas.Add(new ColumnData(name, c));
                                break;
                            }
                        }

                        //用户设定资料内没有栏位纪录
                        if (!have_user_setting)
                        {
                            // Columns added since the last save keep the visibility the grid gives
                            // them now.
                            if (list_column.Count - 1 >= i)
                            {
                                check = list_column[i];
                            }

                            if (!string.IsNullOrEmpty(col))
                            {
                                colDatas.Add(new ColumnData(col, check));
                            }
                        }
                    }
                }
                // Brings the select-all box in line with the freshly built list.
                UpdateAllCheckedStatus();
            }

            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion End Properties

        #region 事件处理
        /// <summary>
        /// Hooks the close button and the title-bar drag from the window template. If the active
        /// template lacks either named part, that handler is simply not attached.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button btnClose = this.GetTemplateChild("PART_Close") as Button;
            if (btnClose != null)
            {
                btnClose.Click += btn_close_Click;
            }

            Border bdr_title = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr_title != null)
            {
                bdr_title.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }
        void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Moves the window while the left button is held on the title bar, which this
            // handler's event guarantees.
            this.DragMove();
        }
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Saves before closing, so choices persist even if the pending timer has not fired
            // yet.
            SaveUserColumnSetting();
            this.Close();
        }

        /// <summary>
        /// After a row checkbox click, if no entry in colDatas is checked, the clicked box is set
        /// back to checked, so at least one column stays selected. The select-all state is then
        /// refreshed and the delayed publish is rescheduled.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;
                bool check = false;

                foreach (ColumnData itm in colDatas)
                {
                    if (itm.Check)
                    {
                        check = true;
                        break;
                    }
                }

                if (!check)
                {
                    cb.IsChecked = true;
                }
                UpdateAllCheckedStatus();
                StartcCangeColumeShowHideTimer();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void StartcCangeColumeShowHideTimer()
        {
            try
            {
                if (null == changeColumeShowHideTimer)
                {
                    // A due time of 1000 ms with a period of 0 makes the timer fire once.
                    // Change(1000, 0) re-arms it the same way.
                    changeColumeShowHideTimer = new Timer(new TimerCallback(DoChangeColumnShowHide), null, 1000, 0);
                }
                else
                {
                    changeColumeShowHideTimer.Change(1000, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, not the UI thread. It saves first, then sends the shared
        /// colDatas itself as the payload. The parent's hash code is appended to the topic, so each
        /// parent view instance gets its own message name.
        /// </summary>
        private void DoChangeColumnShowHide(object state)
        {
            try
            {
                SaveUserColumnSetting();

                if (UDataGrid == parent.dataGrid_PL)
                {
                    Func.SendMessage(this, MessageType.EventAggregator, colDatas, "DeltaSpiritLevel_ChangeColumnShowHide_PL" + parent.GetHashCode());
                }
                else if (UDataGrid == parent.dataGrid_greeks)
                {
                    Func.SendMessage(this, MessageType.EventAggregator, colDatas, "DeltaSpiritLevel_ChangeColumnShowHide_Greeks" + parent.GetHashCode());
                }
                else if (UDataGrid == parent.dataGrid_underlying)
                {
                    Func.SendMessage(this, MessageType.EventAggregator, colDatas, "DeltaSpiritLevel_ChangeColumnShowHide_Underlying" + parent.GetHashCode());
                }
                else if (UDataGrid == parent.dataGrid_Call)
                {
                    Func.SendMessage(this, MessageType.EventAggregator, colDatas, "DeltaSpiritLevel_ChangeColumnShowHide_Call" + parent.GetHashCode());
                }
            }
            catch (Exception ex)
            {
                this.commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// The sender's Tag picks the action. "1" only shows a restart notice. Any other tag,
        /// including "" when the sender is neither a Button nor a CheckBox, sends a
        /// reset-to-default message for this grid, shows a notice and closes. Unlike the show/hide
        /// topics, reset topics carry no hash-code suffix. A null Tag throws, and the exception is
        /// logged.
        /// </summary>
        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string tag = "";
                if (sender is Button)
                {
                    tag = ((Button)sender).Tag.ToString();
                }
                if (sender is CheckBox)
                {
                    tag = ((CheckBox)sender).Tag.ToString();
                }

                DeltaSpiritLevelView view = parent;

                if (tag == "1")
                {
                    DialogWindow dialogWindow = new DialogWindow(false);
                    dialogWindow.Owner = Application.Current.MainWindow;
                    // The resource text has a fallback, and literal "\n" sequences in it become
                    // real line breaks.
                    dialogWindow.txtBlock1.Text = Func.GetResource("NewOrderBox.k513", "重启软件后生效!").ToString().Replace("\\n", Environment.NewLine);
                    dialogWindow.btn_no.Visibility = Visibility.Hidden;
                    dialogWindow.ShowDialog();
                }
                else
                {
                    //恢复默认： 传消息 通知主界面线程进行恢复。恢复后 关掉窗口
                    if (UDataGrid == view.dataGrid_PL)
                    {
                        Func.SendMessage(this, MessageType.EventAggregator, null, "DeltaSpiritLevel_ResetToDefault_PL");
                    }

                    else if (UDataGrid == view.dataGrid_greeks)
                    {
                        Func.SendMessage(this, MessageType.EventAggregator, null, "DeltaSpiritLevel_ResetToDefault_Greeks");
                    }
                    else if (UDataGrid == view.dataGrid_underlying)
                    {
                        Func.SendMessage(this, MessageType.EventAggregator, null, "DeltaSpiritLevel_ResetToDefault_Underlying");
                    }
                    else if (UDataGrid == view.dataGrid_Call)
                    {
                        Func.SendMessage(this, MessageType.EventAggregator, null, "DeltaSpiritLevel_ResetToDefault_Call");
                    }

                    DialogWindow dialogWindow = new DialogWindow(false);
                    dialogWindow.Owner = Application.Current.MainWindow;
                    dialogWindow.txtBlock1.Text = Func.GetResource("NewOrderBox.k514", "重启软件后整数 / 小数设定生效!").ToString().Replace("\\n", Environment.NewLine);
                    dialogWindow.btn_no.Visibility = Visibility.Hidden;
                    dialogWindow.ShowDialog();
                    this.Close();
                }

            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        //保存用户自定义选择
        private void SaveUserColumnSetting()
        {
            // Writes colDatas in its current order as name:True/False pairs joined by commas, e.g.
            // "A:True,B:False", the format ReloadColumns parses. A header containing ',' or ':'
            // would be split differently when read back.
            try
            {
                List<string> list = new List<string>();

                foreach (ColumnData itm in colDatas)
                {
                    list.Add(string.Format("{0}:{1}", itm.Name, itm.Check));
                }
                if (UDataGrid == parent.dataGrid_PL)
                {
                    Util.WriteString("DeltaSpiritLevel", "DeltaSpiritLevel_UserColumnSetting_PL", string.Join(",", list), m_strFile, "utf-8");
                }

                else if (UDataGrid == parent.dataGrid_greeks)
                {
                    Util.WriteString("DeltaSpiritLevel", "DeltaSpiritLevel_UserColumnSetting_Greeks", string.Join(",", list), m_strFile, "utf-8");
                }
                else if (UDataGrid == parent.dataGrid_underlying)
                {
                    Util.WriteString("DeltaSpiritLevel", "DeltaSpiritLevel_UserColumnSetting_Underlying", string.Join(",", list), m_strFile, "utf-8");
                }
                else if (UDataGrid == parent.dataGrid_Call)
                {
                    Util.WriteString("DeltaSpiritLevel", "DeltaSpiritLevel_UserColumnSetting_Call", string.Join(",", list), m_strFile, "utf-8");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// A checked state sets every row on. Unchecked or indeterminate clears every row. Each
        /// change raises the row's notification so its checkbox updates. Unlike the per-row
        /// handler, this lets all columns be cleared.
        /// </summary>
        private void checkBox_all_Click(object sender, RoutedEventArgs e)
        {
            bool? check = (sender as CheckBox).IsChecked;

            if (check == true)
            {
                foreach (ColumnData itm in colDatas)
                {
                    itm.Check = true;
                }
            }
            else
            {
                foreach (ColumnData itm in colDatas)
                {
                    itm.Check = false;
                }
            }

            StartcCangeColumeShowHideTimer();
        }

        /// <summary>
        /// Sets the select-all box to the three-way state: true when every row is checked, false
        /// when none is, and null when the rows are mixed. With an empty list, both flags stay true
        /// and the box becomes checked.
        /// </summary>
        private void UpdateAllCheckedStatus()
        {
            bool all = true;
            bool none = true;

            foreach (ColumnData itm in colDatas)
            {
                if (!itm.Check)
                {
                    all = false;
                }

                if (itm.Check)
                {
                    none = false;
                }
            }

            if (all)
            {
                checkBox_all.IsChecked = true;
            }
            else if (none)
            {
                checkBox_all.IsChecked = false;
            }
            else
            {
                checkBox_all.IsChecked = null;
            }
        }
        #endregion
    }

    /// <summary>
    /// Row model for one grid column. Name and Check raise change notification only when the value
    /// actually changes, which keeps bound checkboxes in sync.
    /// </summary>
    public class ColumnData : INotifyPropertyChanged
    {
        #region 事件

        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        private bool _Check;
        private string _Name;
        /// <summary>
        /// The second argument is the initial Check state.
        /// </summary>
        public ColumnData(string name, bool call)
        {
            _Name = name;
            _Check = call;
        }
        #region Prop


        /// <summary>
        /// Always returns "" and discards anything assigned.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
            set
            {
             
            }
        }

        public bool Check
        {
            get { return _Check; }
            set
            {
                if (_Check == value)
                {
                    return;
                }

                _Check = value;
                Notify("Check");
            }
        }

        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name == value)
                {
                    return;
                }

                _Name = value;
                Notify("Name");
            }
        }

        #endregion
    }
}
