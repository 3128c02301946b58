/*
 * Lets the user choose which option-chain columns are shown for one parent quote view. While the
 * window becomes visible, reset reads the parent's put and call grids into parallel lists indexed
 * by display position. On the first showing, ReloadColumns then builds the checkbox rows either
 * from a saved "Name:Show" string in UserSetting.ini or from those lists. Checkbox clicks restart
 * a one-second timer, and when it fires the row collection is sent as a message whose name carries
 * the parent's hash code. Closing only hides the window, so the same instance and its first-load
 * flag persist between openings.
 */
using I4Framework;
using OptionChains.Views;
using Puzzle.Interfaces.Infrastructure;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;

namespace OptionChains.Views
{
    /// <summary>
    /// ColumnSettingWindowView.xaml 的互動邏輯
    /// </summary>
    public partial class ColumnSettingWindowView : Window, IDisposable
    {
        /// <summary>
        /// Copied from the module when this class is first initialised, so the module must be
        /// initialised before this window type is touched, or this field stays null.
        /// </summary>
        private static ICommonLogs commonLogs = OptionChainsModule.CommonLogs;
        /// <summary>
        /// Rows bound to myDataGrid. The same collection is the payload of the show/hide messages
        /// and is the source of the saved "Name:Show" list.
        /// </summary>
        ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();
        public TQuoteView parent;
        /// <summary>
        /// The four lists are parallel, with one slot per put-grid column at its DisplayIndex. They
        /// hold the header text, the binding path, the put column's visibility (list_column1) and
        /// the matching call column's visibility (list_column2).
        /// </summary>
        public List<string> list_column_order = new List<string>();
        public List<string> list_column_path = new List<string>();
        public List<bool> list_column1 = new List<bool>(); // Show
        public List<bool> list_column2 = new List<bool>();
        /// <summary>
        /// A one-shot timer that groups quick successive clicks into a single show/hide message.
        /// </summary>
        private Timer changeColumeShowHideTimer;
        private string m_strFile = string.Concat(Prop.AppRootPath, "UserSetting.ini");
        /// <summary>
        /// Set to false after the first showing, so saved settings and the symmetry flag are loaded
        /// only once per window instance.
        /// </summary>
        bool firstLoad = true;
        public ColumnSettingWindowView(TQuoteView p)
        {
            InitializeComponent();

            this.parent = p;
            this.Icon = Application.Current.MainWindow.Icon;
            myDataGrid.ItemsSource = this.colDatas;
            checkbox_symmetry.Click += new RoutedEventHandler(checkbox_symmetry_Click);
            radio_sort1.Click += new RoutedEventHandler(radio_sort_Click);
            radio_sort2.Click += new RoutedEventHandler(radio_sort_Click);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(ColumnSettingWindow_IsVisibleChanged);
            // Closing is cancelled in the handler, so the window is hidden rather than destroyed.
            this.Closing += new System.ComponentModel.CancelEventHandler(this.ColumnSettingWindow_Closing);

            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }
            col1.Header = Func.GetResource("OptionChains.ColumnSetting.ColumnName","栏位名称").ToString();
        }

        /// <summary>
        /// Resets all four lists to the put grid's column count, using "" and true as defaults, so
        /// reset can assign slots by DisplayIndex. Slots for skipped or excluded columns keep these
        /// defaults.
        /// </summary>
        private void Initial()
        {
            list_column_path.Clear();
            list_column_order.Clear();
            list_column1.Clear();
            list_column2.Clear();
            for (int i = 0; i < parent.dataGrid_Put.Columns.Count; i++)
            {
                list_column_path.Add("");
                list_column_order.Add("");
                list_column1.Add(true);
                list_column2.Add(true);
            }
        }
        /// <summary>
        /// Rebuilds the parallel lists from the parent's current grids, then refreshes the
        /// select-all checkbox. Any exception is only logged.
        /// </summary>
        private void reset()
        {
            try
            {
                Initial();
                // The excluded display indexes come from a comma-separated setting, with "-1" as
                // the default. For example, "3, 5,x" yields 3 and 5, because entries that fail to
                // parse are skipped.
                string excludeColumn = Func.GetAppCommonProperty("OptionChains_ExcludeColumn", "-1").ToString();
                List<int> excludeIndex = new List<int>();
                string[] exColumns = excludeColumn.Split(',');
                foreach (string exColumn in exColumns)
                {
                    int exIndex;
                    if (int.TryParse(exColumn.Trim(), out exIndex))
                    {
                        excludeIndex.Add(exIndex);
                    }
                }

                if (parent != null)
                {
                    int j = 0;
                    foreach (DataGridTextColumn col in parent.dataGrid_Put.Columns)
                    {
                        // Columns with no header, an empty header or the "NULLCOL" header do not
                        // get list entries.
                        if (col.Header != null && !string.IsNullOrEmpty(col.Header.ToString()) && (col.Header.ToString() != "NULLCOL"))
                        {
                            int index = col.DisplayIndex;
                            // DisplayIndex is used as the slot, so the lists follow the order
                            // shown on screen rather than the order in the Columns collection.
                            if (index >= 0 && !excludeIndex.Contains(index))
                            {
                                list_column_order[index] = col.Header.ToString();
                                string path = (col.Binding as System.Windows.Data.Binding).Path.Path;
                                list_column_path[index] = path;
                                if (col.Visibility == Visibility.Visible)
                                {
                                    list_column1[index] = true;
                                }
                                else
                                {
                                    list_column1[index] = false;
                                }
                                // The first matching call column sets list_column2 and ends the
                                // search. For a put column headed CIV, PIV or "CIV/PIV", the match
                                // is the call column headed "PIV"; any other column is matched by
                                // identical header text.
                                foreach (DataGridTextColumn col2 in parent.dataGrid_Call.Columns)
                                {
                                    if (col2.Header != null && !string.IsNullOrEmpty(col.Header.ToString()) && (col2.Header.ToString() != "NULLCOL"))
                                    {
                                        if (col2.Header.ToString() == "PIV")
                                        {
                                            if (col.Header.ToString() == "CIV" || col.Header.ToString() == "PIV" || col.Header.ToString() == "CIV/PIV")
                                            {
                                                if (col2.Visibility == Visibility.Visible)
                                                {
                                                    list_column2[index] = true;
                                                    break;
                                                }
                                                else
                                                {
                                                    list_column2[index] = false;
                                                    break;
                                                }

                                            }
                                        }
                                        if (col2.Header.ToString() == col.Header.ToString())
                                        {
                                            if (col2.Visibility == Visibility.Visible)
                                            {
                                                list_column2[index] = true;
                                                break;
                                            }
                                            else
                                            {
                                                list_column2[index] = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                                j++;
                            }
                        }
                    }
                }
                // Keeps the tri-state select-all box in step with the rebuilt rows.
                UpdateAllCheckedStatus();
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void checkbox_symmetry_Click(object sender, RoutedEventArgs e)
        {
            // The symmetry choice is stored as "1" or "0". The current rows are then sent at once,
            // without waiting for the debounce timer.
            Common.ColumnSymmetry = Convert.ToBoolean(checkbox_symmetry.IsChecked) == true ? "1" : "0";
            // Adding parent.GetHashCode() to the message name ties the message to this window's
            // parent view.
            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Order, colDatas, "OptionChains_ChangeColumnShowHide" + parent.GetHashCode());
        }

        private void ColumnSettingWindow_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Every time the window becomes visible, reset re-reads the grids. Only the first
                // showing also loads saved rows and the symmetry flag.
                if (Visibility == Visibility.Visible)
                {
                    Window win = Window.GetWindow(this.parent);
                    reset();
                    if (firstLoad)
                    {
                        firstLoad = false;
                        ReloadColumns();
                        checkbox_symmetry.IsChecked = Common.ColumnSymmetry == "1" ? true : false;
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        void ColumnSettingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close keeps this instance alive, so the next showing reuses its rows
            // and its firstLoad state.
            this.Hide();
            e.Cancel = true;
        }
        private void radio_sort_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The sort choice goes out as "1" or "2" under one message name that has no parent
                // suffix.
                if (radio_sort1.IsChecked == true)
                {
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Order, "1", "OptionChains_ChangeStrikePriceSort");
                }
                else if (radio_sort2.IsChecked == true)
                {
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Order, "2", "OptionChains_ChangeStrikePriceSort");
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[]
                {
                    ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// Rebuilds the rows from the grids' current state and saves them. Shown columns are
        /// inserted at a running front index and hidden ones are appended, so on-screen order A
        /// shown, B hidden, C shown becomes the rows A, C, B.
        /// </summary>
        public void SetColumnSetting()
        {

            try
            {
                reset();
                colDatas.Clear();
                int index = 0;
                for (int i = 0; i < this.list_column_order.Count; i++)
                {
                    string colName = this.list_column_order[i];
                    bool show = false;
                    // CIV and PIV both appear as a single "CIV/PIV" name in the list.
                    if (colName == "CIV" || colName == "PIV") colName = "CIV/PIV";
                    if (this.list_column1.Count - 1 >= i)
                    {
                        show = this.list_column1[i];
                    }

                    if (!string.IsNullOrEmpty(colName))
                    {
                        if (!show)
                        {
                            // The localized EvaVol and UserVol column names are kept only when the
                            // "EvaVol" widget permission equals "1" and HasTG is true; otherwise
                            // those rows are left out.
                            if (OptionChainsView.gobalSetting.GetWidgetPermission("EvaVol") != "1" || !OptionChainsView.gobalSetting.HasTG)
                            {
                                if (colName.ToString() != Func.GetResource("OptionChains.column.EvaVol", "拟合 Vol").ToString() && colName.ToString() != Func.GetResource("OptionChains.column.UserVol", "自定义 Vol").ToString())
                                {
                                    colDatas.Add(new ColumnData(colName, show));
                                }
                            }
                            else
                            {
                                colDatas.Add(new ColumnData(colName, show));
                            }
                        }
                        else
                        {
                            if (OptionChainsView.gobalSetting.GetWidgetPermission("EvaVol") != "1" || !OptionChainsView.gobalSetting.HasTG)
                            {
                                if (colName.ToString() != Func.GetResource("OptionChains.column.EvaVol", "拟合 Vol").ToString() && colName.ToString() != Func.GetResource("OptionChains.column.UserVol", "自定义 Vol").ToString())
                                {
                                    colDatas.Insert(index, new ColumnData(colName, show));
                                }
                            }
                            else
                            {
                                colDatas.Insert(index, new ColumnData(colName, show));
                            }
                            // The front index advances for every shown, non-empty name, including
                            // ones that the permission filter left out.
                            index++;
                        }
                    }

                }
                // Writes the rebuilt list straight to the settings file.
                SaveUserColumnSetting();
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Prefers the saved list. It falls back to the grid-derived lists when the file is
        /// missing, the saved string is empty, or the string has fewer entries than there are
        /// column slots. For example, two saved entries against ten slots triggers the fallback.
        /// </summary>
        private void ReloadColumns()
        {
            try
            {
                string strColList = "";
                if (File.Exists(m_strFile))
                {
                    // Reads the OptionChains_UserColumnSetting key from the OptionChains section
                    // of UserSetting.ini as UTF-8.
                    strColList = Util.ReadString("OptionChains", "OptionChains_UserColumnSetting", "", m_strFile, "utf-8", 1024);
                }
                string[] colList = null;
                if (!string.IsNullOrEmpty(strColList))
                {
                    colList = strColList.Split(',');
                }
                if (string.IsNullOrEmpty(strColList) || colList.Count() < this.list_column_order.Count)
                {
                    colDatas.Clear();
                    for (int i = 0; i < this.list_column_order.Count; i++)
                    {
                        string colName = this.list_column_order[i];
                        bool show = false;
                        bool show2 = false;
                        if (this.list_column1.Count - 1 >= i)
                        {
                            show = this.list_column1[i];
                        }
                        if (this.list_column2.Count - 1 >= i)
                        {
                            show2 = this.list_column2[i];
                        }
                        if (colName == "CIV" || colName == "PIV") colName = "CIV/PIV";
                        if (!string.IsNullOrEmpty(colName))
                        {
                            if (OptionChainsView.gobalSetting.GetWidgetPermission("EvaVol") != "1" || !OptionChainsView.gobalSetting.HasTG)
                            {
                                if (colName.ToString() != Func.GetResource("OptionChains.column.EvaVol", "拟合 Vol").ToString() && colName.ToString() != Func.GetResource("OptionChains.column.UserVol", "自定义 Vol").ToString())
                                {
                                    // In the fallback path the rows follow slot order, and each
                                    // row's Show comes from the put column's visibility.
                                    colDatas.Add(new ColumnData(colName, show));
                                }
                            }
                            else
                            {
                                colDatas.Add(new ColumnData(colName, show));
                            }
                        }
                    }
                }
                else
                {
                    colDatas.Clear();
                    foreach (var colStr in colList)
                    {
                        // Each saved entry is "Name:Show". Only the exact text "True", which is
                        // what bool.ToString produces on save, counts as shown.
                        var colName = colStr.Split(':')[0];
                        var colShow = colStr.Split(':')[1] == "True" ? true : false;
                        if (colName == "CIV" || colName == "PIV") colName = "CIV/PIV";
                        // The saved path applies the same permission filter, so vol columns saved
                        // earlier are dropped once the permission is lost.
                        if (OptionChainsView.gobalSetting.GetWidgetPermission("EvaVol") != "1" || !OptionChainsView.gobalSetting.HasTG)
                        {
                            if (colName.ToString() != Func.GetResource("OptionChains.column.EvaVol", "拟合 Vol").ToString() && colName.ToString() != Func.GetResource("OptionChains.column.UserVol", "自定义 Vol").ToString())
                            {
                                colDatas.Add(new ColumnData(colName, colShow));
                            }
                        }
                        else
                        {
                            colDatas.Add(new ColumnData(colName, colShow));
                        }
                    }
                }
                UpdateAllCheckedStatus();
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// If no row is left with Show set, the clicked box is re-checked and nothing is sent, so
        /// at least one column stays visible. Otherwise the select-all box is refreshed and the
        /// send is scheduled.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                CheckBox cb = sender as CheckBox;
                bool isOK = false;
                foreach (ColumnData colData in colDatas)
                {
                    if (colData.Show)
                    {
                        isOK = true;
                        break;
                    }
                }
                if (!isOK)
                {
                    cb.IsChecked = true;
                    return;
                }
                UpdateAllCheckedStatus();
                StartcCangeColumeShowHideTimer();

            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        /// <summary>
        /// The select-all box is set to true when every row is shown, false when none is, and null
        /// when the rows are mixed. An empty list leaves both flags true, so the box becomes
        /// checked.
        /// </summary>
        private void UpdateAllCheckedStatus()
        {

            bool isAllChecked = true;
            bool isAllUnchecked = true;
            foreach (ColumnData colData in colDatas)
            {
                if (!colData.Show)
                {
                    isAllChecked = false;
                }
                else
                {
                    isAllUnchecked = false;
                }
            }

            if (isAllChecked)
            {
                checkBox_all.IsChecked = true;
            }
            else if (isAllUnchecked)
            {
                checkBox_all.IsChecked = false;
            }
            else
            {
                checkBox_all.IsChecked = null;
            }

        }
        private void StartcCangeColumeShowHideTimer()
        {
            if (changeColumeShowHideTimer == null)
            {
                // A due time of 1000 ms with a period of 0 fires once. Calling Change on an
                // existing timer restarts that countdown, so a burst of clicks within a second
                // sends one message.
                changeColumeShowHideTimer = new System.Threading.Timer(DoChangeColumnShowHide, null, 1000, 0);
            }
            else
            {
                changeColumeShowHideTimer.Change(1000, 0);
            }
        }
        public void Dispose()
        {
            if (changeColumeShowHideTimer != null)
            {
                changeColumeShowHideTimer.Dispose();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, not the UI thread, and sends the live row collection as
        /// the payload.
        /// </summary>
        private void DoChangeColumnShowHide(object state)
        {
            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Order, colDatas, "OptionChains_ChangeColumnShowHide" + parent.GetHashCode());
        }

        /// <summary>
        /// Hooks the close button and the title-bar drag only when the template defines PART_Close
        /// and PART_TITLEBAR.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button closeButton = this.GetTemplateChild("PART_Close") as Button;
                if (closeButton != null)
                {
                    closeButton.Click += new RoutedEventHandler(this.btn_close_Click);
                }
                Border border = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (border != null)
                {
                    border.MouseLeftButtonDown += new MouseButtonEventHandler(this.bdr_MouseLeftButtonDown);
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the custom title bar drag the window.
            DragMove();
        }

        /// <summary>
        /// 關閉
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Saves before closing. Because the Closing handler cancels the close, the window is
            // only hidden.
            SaveUserColumnSetting();
            this.Close();
        }

        private void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                checkbox_symmetry.IsEnabled = true;
                // Sets a flag on the parent's parent view, then sends a reset message with no
                // payload under this parent's message name.
                parent.parent.isFirstResetToDefault = true;
                // 恢復預設值
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Order, null, "OptionChains_ResetToDefault" + parent.GetHashCode());
                this.Close();
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void checkBox_all_Click(object sender, RoutedEventArgs e)
        {
            // A null (mixed) state counts as unchecked, so that click hides every row. Unlike
            // CheckBox_Click, this path does not keep a row shown.
            bool isChecked = (sender as CheckBox).IsChecked.GetValueOrDefault();
            if (isChecked)
            {
                foreach (ColumnData colData in colDatas)
                {
                    colData.Show = true;
                }
            }
            else
            {
                foreach (ColumnData colData in colDatas)
                {
                    colData.Show = false;
                }
            }
            StartcCangeColumeShowHideTimer();
        }

        private void SaveUserColumnSetting()
        {
            try
            {
                List<string> userColumnList = new List<string>();
                foreach (ColumnData colData in colDatas)
                {
                    // Entries look like "Bid:True" and are joined with commas. A column name that
                    // contains ',' or ':' would be split wrongly when ReloadColumns reads it back.
                    userColumnList.Add(string.Format("{0}:{1}", colData.Name, colData.Show));
                }
                Util.WriteString("OptionChains", "OptionChains_UserColumnSetting", string.Join(",", userColumnList), m_strFile, "utf-8");
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
