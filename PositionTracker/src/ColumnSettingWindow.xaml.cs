/*
 * Lets the user choose which columns of one PositionTrackerView grid are shown, and stores that
 * choice per grid in UserSetting.ini. Each time the window becomes visible, reset() copies the
 * grid's column order and visibility into two parallel lists. On the first showing,
 * ReloadColumns() merges those lists with the saved "Name:True/False" string to fill colDatas, the
 * list bound to myDataGrid. Check-box handlers push changes back through
 * parent.ModifyColumnSetting, and UpdateAllCheckedStatus keeps the select-all box in step.
 * colDatas is written back to the ini file when the template close button is clicked and after
 * SetColumnSetting rebuilds it.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using PositionTracker.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace PositionTracker
{
    /// <summary>
    /// ColumnSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ColumnSettingWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields start at 0, so the constructor's first assignment from the grid only
        /// notifies and calls the parent when the grid value is non-zero.
        /// </summary>
        private int _FrontSize;
        private int _RowHeight;

        /// <summary>
        /// PositionTrackerView
        /// </summary>
        public PositionTrackerView parent;

        /// <summary>
        /// PositionTrackerView DataGrid
        /// </summary>
        private DataGrid UDataGrid;

        /// <summary>
        /// 下庫存欄位順序
        /// </summary>
        public List<string> list_column_order = new List<string>();

        /// <summary>
        /// 下庫存欄位顯示/隱藏
        /// </summary>
        public List<bool> list_column = new List<bool>();

        /// <summary>
        /// 存放用戶Column Setting Name
        /// </summary>
        public static ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();

        /// <summary>
        /// One ini file holds a saved entry for each grid. ReloadColumns and SaveUserColumnSetting
        /// pick the key by comparing UDataGrid with the parent's grids.
        /// </summary>
        private string m_strFile = I4Framework.Prop.AppRootPath + "UserSetting.ini";

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 通知的方法
        /// </summary>
        /// <param name="propName">屬性的名稱</param>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Front size
        /// </summary>
        public int FrontSize
        {
            get
            {
                return _FrontSize;
            }
            set
            {
                // Equal values return before notifying, so setting the current size again never
                // applies it to the grid again.
                if (_FrontSize == value)
                    return;
                _FrontSize = value;
                Notify("FrontSize");

                // Font-size edits reach the grid only through this call. parent is assigned in the
                // constructor before FrontSize and RowHeight are first set, so even those first
                // assignments call the parent.
                if (parent != null)
                    parent.ChangeFrontSize(_FrontSize);
            }

        }

        /// <summary>
        /// Row Height
        /// </summary>
        public int RowHeight
        {
            get
            {
                return _RowHeight;
            }
            set
            {
                if (_RowHeight == value)
                    return;
                _RowHeight = value;
                Notify("RowHeight");

                // Works like FrontSize: only a real change is passed to the parent's row-height
                // handler.
                if (parent != null)
                    parent.ChangeRowHeight(_RowHeight);
            }

        }

        /// <summary>
        /// Guards ReloadColumns, so saved settings are merged into colDatas only on the first
        /// showing; later showings only copy the grid state again through reset().
        /// </summary>
        private bool firstLoad = true;

        /// <summary>
        /// 欄位設定視窗
        /// </summary>
        /// <param name="p"></param>
        public ColumnSettingWindow(PositionTrackerView p, DataGrid datagrid)
        {
            try
            {
                InitializeComponent();

                parent = p;
                UDataGrid = datagrid;
                // Bindings such as FrontSize and RowHeight resolve against the window itself.
                this.DataContext = this;
                this.Owner = Application.Current.MainWindow;
                this.Icon = Application.Current.MainWindow.Icon;

                this.IsVisibleChanged += ColumnSettingWindow_IsVisibleChanged;

                // With the Dark extended-resource theme, the window takes the BlackWindow style
                // from the resources.
                if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
                {
                    this.Style = Func.GetResource("BlackWindow") as Style;
                }

                // colDatas is static, so every instance of this window binds the same collection,
                // and each rebuild clears and refills that shared list.
                this.myDataGrid.ItemsSource = colDatas;


                // The casts truncate the grid's double sizes: a FontSize of 12.5 becomes 12, and
                // the setter then passes 12 back to the parent.
                this.RowHeight = (int)this.UDataGrid.RowHeight;
                this.FrontSize = (int)this.UDataGrid.FontSize;

            }
            catch (Exception ex)
            {
                // Failures here are only logged, so the constructor still returns a window that
                // may be only partly set up.
                Func.SystemLogger(LogStatus.Errors, this, ex.Message + Environment.NewLine + ex.StackTrace);

            }
        }

        /// <summary>
        /// ColumnSettingWindow_Loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColumnSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Initial()
        {
            // Sizes both lists to the grid's column count with placeholders ("" and true) so
            // reset() can write by DisplayIndex. Slots left empty belong to columns reset() skips,
            // and the empty-name checks drop them later.
            this.list_column_order.Clear();
            this.list_column.Clear();

            for (int i = 0; i < this.UDataGrid.Columns.Count; i++)
            {
                this.list_column_order.Add("");
                this.list_column.Add(true);
            }
        }


        /// <summary>
        /// 記錄資訊用來復原
        /// </summary>
        private void reset()
        {
            try
            {
                Initial();
                if (this.parent != null)
                {
                    // Only text columns with a non-empty header are recorded, at their
                    // DisplayIndex rather than their place in Columns. Example: column A at
                    // display 1 and hidden B at display 0 give order [B, A] and flags [false,
                    // true]; a template column at display 2 keeps its "" slot.
                    foreach (DataGridColumn column in this.UDataGrid.Columns)
                    {
                        if (column is DataGridTextColumn && !string.IsNullOrEmpty(column.Header.ToString()))
                        {
                            int index = column.DisplayIndex;
                            this.list_column_order[index] = column.Header.ToString();

                            if (column.Visibility == Visibility.Visible)
                            {
                                this.list_column[index] = true;
                            }
                            else
                            {
                                this.list_column[index] = false;
                            }
                        }
                    }
                }

                // Only the select-all box is refreshed here; colDatas itself is not rebuilt.
                UpdateAllCheckedStatus();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Errors, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// ColumnSettingWindow_IsVisibleChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColumnSettingWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // IsVisibleChanged also fires on hiding, so this check limits the work to
                // showings.
                if (this.Visibility == Visibility.Visible)
                {
                    reset();
                    if (firstLoad)
                    {
                        firstLoad = false;
                        // Runs after reset() because it reads the freshly filled list_column_order
                        // and list_column.
                        ReloadColumns();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Errors, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// SetColumnSetting()
        /// </summary>
        public void SetColumnSetting()
        {
            try
            {
                // Takes a fresh copy of the grid state first, so the list reflects the grid's
                // current order and visibility rather than any saved string.
                reset();
                colDatas.Clear();

                int insertCount = 0;


                for (int i = 0; i < list_column_order.Count; i++)
                {
                    string name = this.list_column_order[i];

                    // For the fromMaster position type, the column whose header matches resource
                    // RealtimeFund.Title.k16 and the RiskRate column are left out of the list.
                    if ((name == Func.GetResource("RealtimeFund.Title.k16").ToString() || name == "RiskRate") && parent.m_PositionType == PositionTrackerView.PositionType.fromMaster)
                    {
                        continue;
                    }

                    bool isCheck = false;
                    // Guards against list_column being shorter than list_column_order; a missing
                    // flag counts as unchecked.
                    if (list_column.Count - 1 >= i)
                        isCheck = list_column[i];
                    if (!string.IsNullOrEmpty(name))
                    {
                        // Checked columns are inserted at insertCount, so they keep grid order at
                        // the top, and unchecked ones are appended after them. Example: order [A,
                        // B, C] with flags [true, false, true] yields A, C, B.
                        if (!isCheck)
                        {
                            colDatas.Add(new ColumnData(name, isCheck));
                        }
                        else
                        {
                            colDatas.Insert(insertCount, new ColumnData(name, isCheck));
                            insertCount++;
                        }
                    }

                }
                // Saves the rebuilt list at once, so the ini entry follows the new order.
                SaveUserColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Errors, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }




        private void ReloadColumns()
        {
            try
            {
                // stor stays empty when the ini file is missing or UDataGrid is none of the four
                // known grids; every column then takes its grid visibility.
                string stor = "";
                // 是否有紀錄用戶最近一次設定
                if (this.UDataGrid == parent.DetailGrid)
                {
                    if (File.Exists(m_strFile))
                    {
                        stor = TCoreAPI.Util.ReadString(parent.Session, "PositionTracker_UserDetailColumnSetting", "", m_strFile, "utf-8", 1024);
                    }

                 }
                else if (this.UDataGrid == parent.TotalGrid)
                {
                    if (File.Exists(m_strFile))
                    {
                        stor = TCoreAPI.Util.ReadString(parent.Session, "PositionTracker_UserTotalColumnSetting", "", m_strFile, "utf-8", 1024);
                    }
                }
                else if (this.UDataGrid == parent.SubtotalGrid)
                {
                    if (File.Exists(m_strFile))
                    {
                        stor = TCoreAPI.Util.ReadString(parent.Session, "PositionTracker_UserSubTotalColumnSetting", "", m_strFile, "utf-8", 1024);
                    }
                }
                else if (this.UDataGrid == parent.MonthGrid)
                {
                    if (File.Exists(m_strFile))
                    {
                        stor = TCoreAPI.Util.ReadString(parent.Session, "PositionTracker_UserMonthColumnSetting", "", m_strFile, "utf-8", 1024);
                    }
                }


                string[] storTempArr = null;
                if (!string.IsNullOrEmpty(stor))
                {
                    // The saved value is comma-separated Name:Flag pairs as SaveUserColumnSetting
                    // writes them, e.g. "A:True,B:False".
                    storTempArr = stor.Split(',');

                }

                Dictionary<string, bool> indexedData = new Dictionary<string, bool>();
                try
                {

                    if (storTempArr != null)
                    {
                        foreach (string item in storTempArr)
                        {
                            // An entry without ':' throws at itemTempArr[1]; the inner catch logs
                            // it and keeps the pairs parsed before it. Any flag other than the
                            // exact text "True" reads as false, and a repeated name keeps its last
                            // flag.
                            string[] itemTempArr = item.Split(':');
                            string name = itemTempArr[0];
                            bool bl = (itemTempArr[1] == "True") ? true : false;
                            indexedData[name] = bl;

                        }
                    }


                }
                catch (Exception ex1)
                {

                    TCoreAPI.Logger.Exception(this, ex1);
                }


                colDatas.Clear();
                // The order always follows the grid copy; the saved string only supplies check
                // states, and its order is not used.
                for (int i = 0; i < list_column_order.Count; i++)
                {
                    string name = this.list_column_order[i];

                    if ((name == Func.GetResource("RealtimeFund.Title.k16").ToString() || name == "RiskRate") && parent.m_PositionType == PositionTrackerView.PositionType.fromMaster)
                    {
                        continue;
                    }

                    // The 1%Delta header is looked up and listed as 1%$Delta. Because
                    // SaveUserColumnSetting writes colDatas names, it is also saved under
                    // 1%$Delta.
                    if (name == "1%Delta")
                    {
                        name = "1%$Delta";
                    }

                    bool isCheck = false;
                    // A saved flag wins; a column absent from the saved string falls back to its
                    // current grid visibility.
                    if (indexedData.TryGetValue(name, out bool bl))
                    {
                        isCheck = bl;
                    }
                    else if (list_column.Count - 1 >= i)
                        isCheck = list_column[i];


                    if (!string.IsNullOrEmpty(name))
                        colDatas.Add(new ColumnData(name, isCheck));
                }

                UpdateAllCheckedStatus();
            }
            catch (Exception ex2)
            {
                Func.SystemLogger(LogStatus.Errors, this, ex2.Message + Environment.NewLine + ex2.StackTrace);
            }
        }

        /// <summary>
        /// Collects the non-empty headers of text and template columns in Columns order, not
        /// display order; other column types are skipped.
        /// </summary>
        private List<string> GetAllColumnHeader(DataGrid dataGrid)
        {
            List<string> columnHeader = new List<string>();

            foreach (var column in dataGrid.Columns)
            {
                if (column is DataGridTextColumn textColumn)
                {
                    if (textColumn.Header != null && !string.IsNullOrEmpty(textColumn.Header.ToString()))
                    {
                        columnHeader.Add(textColumn.Header.ToString());
                    }
                }
                else if (column is DataGridTemplateColumn templateColumn)
                {
                    if (templateColumn.Header != null && !string.IsNullOrEmpty(templateColumn.Header.ToString()))
                    {
                        columnHeader.Add(templateColumn.Header.ToString());
                    }

                }
            }

            return columnHeader;
        }

        public override void OnApplyTemplate()
        {
            // Template parts are looked up by name; a template without PART_Close or PART_TITLEBAR
            // simply gets no handler for that part.
            var closebtn = this.GetTemplateChild("PART_Close") as Button;

            if (closebtn != null)
            {
                closebtn.Click += new RoutedEventHandler(this.btn_close_Click);

            }

            var border = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (border != null)
            {
                border.MouseLeftButtonDown += new MouseButtonEventHandler(this.bdr_MouseLeftButtonDown);
            }


        }

        /// <summary>
        /// 左鍵拖曳
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// btn_close_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Saves before closing, so the check states shown are what the next ReloadColumns
            // reads.
            SaveUserColumnSetting();
            this.Close();
        }

        /// <summary>
        /// CheckBox_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            // 檢查是否有任一項勾選
            bool anyItemChecked = false;

            // Keeps at least one column checked: if the click cleared the last one, the clicked
            // box is checked again before the grid is updated.
            foreach (var item in colDatas)
            {
                if (item.Check)
                {
                    anyItemChecked = true;
                    break;
                }
            }

            // 如果沒有任何一項勾選，則將這個CheckBox設為選中狀態
            if (!anyItemChecked)
            {
                cb.IsChecked = true;
            }
            if (this.parent != null)
            {
                // Applies the current colDatas state to the grid before the select-all box is
                // refreshed.
                parent.ModifyColumnSetting(UDataGrid);
            }
            UpdateAllCheckedStatus();
        }



        /// <summary>
        /// 確定、取消按鈕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            string tag = "";
            if (sender is Button btnSender)
            {
                // The tag may come from either a Button or a CheckBox; a sender with a null Tag
                // throws here, and the catch-less handler lets it propagate.
                tag = btnSender.Tag.ToString();
            }
            if (sender is CheckBox sender2)
            {
                tag = sender2.Tag.ToString();
            }
            // Tag "1" only shows an information dialog with its No button hidden and leaves this
            // window open. Literal \n sequences in the resource text become line breaks.
            if (tag == "1")
            {
                #region 目前架構只支援重啟軟體後使用
                TCoreAPI.DialogWindow dialog = new TCoreAPI.DialogWindow(false)
                {
                    Owner = Application.Current.MainWindow,
                    txtBlock1 = { Text = Func.GetResource("NewOrderBox.k513").ToString().Replace("\\n", "\r\n") },
                    btn_no = { Visibility = Visibility.Hidden }
                };
                dialog.ShowDialog();
                #endregion
            }
            else
            {
                // Any other tag requests the grid's default column layout through a framework
                // message. A grid other than the four known ones gets the RTotal message.
                if (UDataGrid == parent.DetailGrid)
                {
                    Func.SendMessage(this, MessageType.Handle, null, "PositionTracker_ResetToDefault");
                }
                else if (UDataGrid == parent.TotalGrid)
                {
                    Func.SendMessage(this, MessageType.Handle, null, "PositionTracker_ResetToTotalDefault");
                }
                else if (UDataGrid == parent.SubtotalGrid)
                {
                    Func.SendMessage(this, MessageType.Handle, null, "PositionTracker_ResetToSubTotalDefault");
                }
                else if (UDataGrid == parent.MonthGrid)
                {
                    Func.SendMessage(this, MessageType.Handle, null, "PositionTracker_ResetToMonthDefault");
                }
                else
                {
                    Func.SendMessage(this, MessageType.Handle, null, "PositionTracker_ResetToRTotalDefault");
                }
                this.Close();
            }

        }

        /// <summary>
        /// SaveUserColumnSetting
        /// </summary>
        private void SaveUserColumnSetting()
        {
            try
            {
                List<String> storColumns = new List<string>();
             
                // 寫入欄位顯示資訊

                foreach (var colSetting in colDatas)
                {
                    // Each row becomes Name:True or Name:False in colDatas order, joined with
                    // commas, e.g. A:True,B:False, which is the format ReloadColumns parses.
                    storColumns.Add($"{colSetting.Name}:{colSetting.Check}");
                }

                // Grids other than the four known ones write nothing.
                if (this.UDataGrid == parent.DetailGrid)
                {
                    TCoreAPI.Util.WriteString(parent.Session, "PositionTracker_UserDetailColumnSetting", String.Join(",", storColumns), m_strFile, "utf-8");
                }

                else if (this.UDataGrid == parent.TotalGrid)
                {
                    TCoreAPI.Util.WriteString(parent.Session, "PositionTracker_UserTotalColumnSetting", String.Join(",", storColumns), m_strFile, "utf-8");
                }

                else if (this.UDataGrid == parent.SubtotalGrid)
                {
                    TCoreAPI.Util.WriteString(parent.Session, "PositionTracker_UserSubTotalColumnSetting", String.Join(",", storColumns), m_strFile, "utf-8");
                }
                else if (this.UDataGrid == parent.MonthGrid)
                {
                    TCoreAPI.Util.WriteString(parent.Session, "PositionTracker_UserMonthColumnSetting", String.Join(",", storColumns), m_strFile, "utf-8");
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Errors, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        private void checkBox_all_Click(object sender, RoutedEventArgs e)
        {
            bool? blgoal = (sender as CheckBox).IsChecked;
            // An indeterminate (null) state is treated like unchecked and clears every row.
            if (blgoal == true)
            {
                foreach (var datarow in colDatas)
                {
                    datarow.Check = true;
                }
            }
            else
            {
                foreach (var datarow in colDatas)
                {
                    datarow.Check = false;
                }
            }
            if (this.parent != null)
            {
                // Pushes the bulk change to the grid in one call after every row is set.
                parent.ModifyColumnSetting(UDataGrid);
            }
        }

        private void UpdateAllCheckedStatus()
        {
            // Both flags start true, so an empty colDatas leaves the select-all box checked; mixed
            // rows give the indeterminate null state.
            bool allChecked = true;
            bool allUnchecked = true;
            foreach (var datarow in colDatas)
            {
                if (!datarow.Check)
                {
                    allChecked = false;
                }
                if (datarow.Check)
                {
                    allUnchecked = false;
                }
            }

            if (allChecked)
            {
                this.checkBox_all.IsChecked = true;
            }
            else if (allUnchecked)
            {
                this.checkBox_all.IsChecked = false;
            }
            else
            {
                this.checkBox_all.IsChecked = null;
            }
        }
    }


    /// <summary>
    /// Row model for myDataGrid: a column name and its show flag, both raising PropertyChanged so
    /// bound controls see changes.
    /// </summary>
    public class ColumnData : System.ComponentModel.INotifyPropertyChanged
    {
        private bool _Check;
        private string _Name;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }

        public ColumnData(string name, bool call)
        {

            // Fields are set directly, so construction raises no PropertyChanged.
            this._Name = name;
            this._Check = call;

        }

        /// <summary>
        /// RowTitle always reads as empty and ignores writes.
        /// </summary>
        public string RowTitle
        {
            get
            {
                return "";
            }
            set
            {

            }
        }
        /// <summary>
        /// 選取
        /// </summary>
        public bool Check
        {
            get
            {
                return _Check;
            }
            set
            {
                // Equal values return early, so only real changes notify.
                if (_Check == value)
                    return;
                _Check = value;
                Notify("Check");
            }

        }

        /// <summary>
        /// 欄位名稱
        /// </summary>
        public string Name
        {
            get
            {
                return _Name;
            }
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
