/*
 * Lets the user pick which columns of one of the parent report's three grids (spread, order or
 * fill) are shown. Reset copies the grid's column headers and visibility into two parallel lists
 * indexed by display position. On the window's first showing, ReloadColumns merges those lists
 * with a per-grid string saved in UserSetting.ini and fills the static colDatas, which the list in
 * the window is bound to. A checkbox click restarts a one-shot timer that, after one second, sends
 * colDatas in a message whose name carries the grid and the parent's hash code. Closing the window
 * writes colDatas back to the file as comma-separated "Name:True" entries.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;
using Application = System.Windows.Application;
using Define = I4Framework.Define;
using MessageBox = System.Windows.MessageBox;

namespace SpreadReportModule.Views
{
    /// <summary>
    /// ColumnSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ColumnSettingWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so every instance of this window shares one collection, and each instance clears
        /// and refills it.
        /// </summary>
        public static ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();
        public SpreadReportView parent;
        /// <summary>
        /// The file name is appended to Prop.AppRootPath with no separator added here.
        /// </summary>
        private string m_strFile = Prop.AppRootPath + "UserSetting.ini";
        /// <summary>
        /// Saved settings are read from the file only on the first showing; later showings run only
        /// Reset.
        /// </summary>
        private bool m_bIsFirstLoad = true;
        /// <summary>
        /// The grid this window edits; it is compared by reference with the parent's three grids to
        /// choose the settings key and the message name.
        /// </summary>
        private System.Windows.Controls.DataGrid UDataGrid;
        /// <summary>
        /// Created on the first checkbox change and then reused, so at most one pending send exists
        /// per window.
        /// </summary>
        private System.Threading.Timer changeColumeShowHideTimer = null;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)

                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        #region Constructor
        /// <summary>
        /// назначение столбцов по умолчанию
        /// </summary>
        public List<string> list_column_order = new List<string>();//указывает название   
        /// <summary>
        /// Visibility flags parallel to list_column_order: the same index is the same display
        /// position.
        /// </summary>
        public List<bool> list_column = new List<bool>();
        /// <summary>
        /// Initializes a new instance of the ColumnSetting class.
        /// </summary>

        public ColumnSettingWindow(SpreadReportView p, System.Windows.Controls.DataGrid dataGrid)
        {
            try
            {
                InitializeComponent();
                this.parent = p;
                UDataGrid = dataGrid;

                this.DataContext = this;
                // If MainWindow is null, reading its Icon throws, the remaining steps are skipped
                // and the error is only logged.
                this.Owner = Application.Current.MainWindow;
                this.Icon = Application.Current.MainWindow.Icon;
                this.myDataGrid.ItemsSource = colDatas;
                this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.ColumnSetting_IsVisibleChanged);

                // The dark window style is applied only when the extended-resources property is
                // exactly "Dark".
                if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
                    this.Style = Func.GetResource("BlackWindow", null) as Style;                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.E, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Each template part is optional; a missing close button or title bar is skipped, so that
        /// action is just not available.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button close = this.GetTemplateChild("PART_Close") as Button;
            if (close != null)
            {
                close.Click += new RoutedEventHandler(btn_close_Click);
            }
            Border titlebar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (titlebar != null)
            {
                titlebar.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }

        }
        /// <summary>
        /// Sizes both lists to the column count, with "" and true, so that Reset can write by
        /// DisplayIndex; slots Reset leaves at "" are dropped later by the IsNullOrEmpty checks.
        /// </summary>
        private void DataInitialize()
        {
            list_column_order.Clear();
            list_column.Clear();
            
            for(int i = 0; i < UDataGrid.Columns.Count; ++i)
            {
                list_column_order.Add("");
                list_column.Add(true);
            }
        }
        public void Reset()
        {
            try
            {
                DataInitialize();

                // Without a parent the lists keep only their placeholders, so every later step
                // sees no named columns.
                if (this.parent != null)
                {
                    foreach (System.Windows.Controls.DataGridColumn column in UDataGrid.Columns)
                    {
                        // Only template and text columns with a header are listed; any other
                        // column keeps an empty slot.
                        if (column is System.Windows.Controls.DataGridTemplateColumn || column is System.Windows.Controls.DataGridTextColumn)
                        {
                            if (column.Header != null)
                            {
                                // DisplayIndex puts entries in on-screen order: a column declared
                                // third but shown first lands at index 0.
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
            catch (Exception excp)
            {
                Func.SystemLogger(Define.LogStatus.E, this, excp.Message + Environment.NewLine + excp.StackTrace);
            }
        }

        /// <summary>
        /// Reset runs on every showing; on the first one ReloadColumns then builds colDatas from
        /// the refreshed lists.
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
                Func.SystemLogger(Define.LogStatus.E, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region Method
        /// <summary>
        /// установить повторную проверку того, какие столбцы должны отображаться
        /// </summary>
        public void SetColumnSetting()
        {
            try
            {
                Reset();
                colDatas.Clear();
                int nCheckIndex = 0;
                for (int i = 0; i < list_column_order.Count; ++i)
                {
                    string strName = list_column_order[i];
                    bool bCheck = false;
                    // Guards the index, although after DataInitialize the two lists have the same
                    // length.
                    if ((list_column.Count - 1) >= i)
                    {
                        bCheck = list_column[i];
                    }
                    if (!string.IsNullOrEmpty(strName))
                    {
                        if (bCheck == false)
                        {
                            colDatas.Add(new ColumnData(strName, bCheck));
                        }
                        else
                        {
                            // nCheckIndex counts the checked entries inserted so far, so each
                            // checked column goes after the earlier checked ones but before any
                            // unchecked one.
                            colDatas.Insert(nCheckIndex, new ColumnData(strName, bCheck));
                            ++nCheckIndex;
                        }
                    }
                }

                SaveUserColumnSetting();
            }
            catch (Exception excp)
            {
                Func.SystemLogger(Define.LogStatus.E, this, excp.Message + Environment.NewLine + excp.StackTrace);
            }
        }

        private void ReloadColumns()
        {
            try
            {
                string strUserColumnSetting_Txn = "";

                if (System.IO.File.Exists(m_strFile))
                {
                    // Each grid has its own key in the "SpreadReportModule" section; if the file
                    // is missing the string stays empty.
                    if (UDataGrid == parent.datagrid_spread)
                        strUserColumnSetting_Txn = Util.ReadString("SpreadReportModule", "SpreadReportModule_UserColumnSetting_Spread", "", m_strFile);
                    else if (UDataGrid == parent.datagrid_order)
                        strUserColumnSetting_Txn = Util.ReadString("SpreadReportModule", "SpreadReportModule_UserColumnSetting_Order", "", m_strFile);
                    if (UDataGrid == parent.datagrid_fill)
                        strUserColumnSetting_Txn = Util.ReadString("SpreadReportModule", "SpreadReportModule_UserColumnSetting_Fill", "", m_strFile);
                    
                }

                string[] strUserColumnSettings_Txn = null;
                if (!string.IsNullOrEmpty(strUserColumnSetting_Txn))
                {
                    strUserColumnSettings_Txn = strUserColumnSetting_Txn.Split(',');
                }

                // Falls back to the grid's own state when nothing is saved or the saved list has
                // fewer than column count minus 3 entries; with 10 columns, 6 saved entries fall
                // back and 7 are used. The short-circuit keeps the null array from being read.
                if (string.IsNullOrEmpty(strUserColumnSetting_Txn) || (strUserColumnSettings_Txn.Count() < list_column_order.Count - 3))
                {
                    colDatas.Clear();
                    for (int i = 0; i < list_column_order.Count; ++i)
                    {
                        string strName = list_column_order[i];
                        bool bCheck = false;
                        if ((list_column.Count - 1) >= i)
                        {
                            bCheck = list_column[i];
                        }
                        if (!string.IsNullOrEmpty(strName))
                        {
                            colDatas.Add(new ColumnData(strName, bCheck));
                        }
                    }
                }
                else
                {
                    colDatas.Clear();
                    // Merge: entries follow the grid's display order, with the saved checked state
                    // for names found in the file and the grid's visibility for the rest; saved
                    // names the grid lacks are ignored.
                    for (int i = 0; i < list_column_order.Count; ++i)
                    {
                        string strName = list_column_order[i];
                        bool bCheck = false;
                        bool bInFile = false;

                        foreach (var strColumnSetting_Txn in strUserColumnSettings_Txn)
                        {
                            // Entries must look like "Name:True" or "Name:False", so names must
                            // not contain ',' or ':'; only "True" counts as checked, and an entry
                            // with no ':' throws, leaving colDatas partly filled and the error
                            // logged.
                            var strUserColumnName_Txn = strColumnSetting_Txn.Split(':')[0];
                            var bUserColumnCheck_Txn = strColumnSetting_Txn.Split(':')[1] == "True" ? true : false;
                            if (strName == strUserColumnName_Txn)
                            {
                                bInFile = true;
                                colDatas.Add(new ColumnData(strUserColumnName_Txn, bUserColumnCheck_Txn));
                                break;
                            }
                        }
                        if (bInFile == false)
                        {
                            if ((list_column.Count - 1) >= i)
                            {
                                bCheck = list_column[i];
                            }
                            if (!string.IsNullOrEmpty(strName))
                            {
                                colDatas.Add(new ColumnData(strName, bCheck));
                            }
                        }
                    }
                }

                UpdateAllCheckedStatus();
            }
            catch (Exception excp)
            {
                Func.SystemLogger(Define.LogStatus.E, this, excp.Message + Environment.NewLine + excp.StackTrace);
            }
        }
        #endregion
        #region Event
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            //Save userColumnSetting
            SaveUserColumnSetting();
            this.Close();
        }
        /// <summary>
        /// At least one column stays visible: if no entry in colDatas is checked after this click,
        /// the clicked box is set back to checked.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox check = sender as CheckBox;
                bool bAnyChecked = false;
                foreach (var col in colDatas)
                {
                    if (col.Check)
                    {
                        bAnyChecked = true;
                        break;
                    }
                }
                if (!bAnyChecked)
                {
                    check.IsChecked = true;
                }

                UpdateAllCheckedStatus();
                // The grid is not changed directly; the update is sent once the timer fires.
                StartcCangeColumeShowHideTimer();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.E, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void StartcCangeColumeShowHideTimer()
        {
            try
            {
                if (changeColumeShowHideTimer == null)
                {
                    // Due time 1000 ms with period 0 fires once; Change restarts the delay, so
                    // fast clicks give one send one second after the last click.
                    this.changeColumeShowHideTimer = new System.Threading.Timer(DoChangeColumnShowHide, null, 1000, 0);
                }
                else
                {
                    changeColumeShowHideTimer.Change(1000, 0);
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.E, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        /// <summary>
        /// Runs on a thread-pool thread of System.Threading.Timer. The parent's hash code in the
        /// message name tells apart the parent report views, and the live colDatas collection is
        /// passed, not a copy.
        /// </summary>
        private void DoChangeColumnShowHide(Object state)
        {
            if (UDataGrid == parent.datagrid_spread)
                Func.SendMessage(this, Define.MessageType.Inside, colDatas, "SpreadReportModule_ChangeColumnShowHide_Spread" + parent.GetHashCode());
            else if (UDataGrid == parent.datagrid_order)
                Func.SendMessage(this, Define.MessageType.Inside, colDatas, "SpreadReportModule_ChangeColumnShowHide_Order" + parent.GetHashCode());
            else if (UDataGrid == parent.datagrid_fill)
                Func.SendMessage(this, Define.MessageType.Inside, colDatas, "SpreadReportModule_ChangeColumnShowHide_Fill" + parent.GetHashCode());
        }
        /// <summary>
        /// Tag "1" only shows the restart notice and keeps the window open; any other tag sends the
        /// reset-to-default message for this grid, shows the second notice and closes.
        /// </summary>
        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            string strTag = "";
            if (sender is Button)
            {
                strTag = ((Button)sender).Tag.ToString();
            }
            if (sender is CheckBox)
            {
                strTag = ((CheckBox)sender).Tag.ToString();
            }
            // Local copy of the field with the same value.
            var parent = this.parent;           
            if (strTag == "1")
            {                
                DialogWindow myDialogWindow = new DialogWindow(false);
                myDialogWindow.Owner = Application.Current.MainWindow;
                // The resource text holds literal "\n" sequences, which are turned into real line
                // breaks before display.
                myDialogWindow.txtBlock1.Text = Func.GetResource("NewOrderBox.k513", "重启软件后生效!").ToString().Replace("\\n", "\r\n");
                myDialogWindow.btn_no.Visibility = Visibility.Collapsed;
                myDialogWindow.ShowDialog();
                return;
            }
            else if (UDataGrid == parent.datagrid_spread)
            {
                Func.SendMessage(this, Define.MessageType.Inside, null, "PositionTracker_ResetToDefault_Spread");
            }
            else if (UDataGrid == parent.datagrid_order)
            {
                Func.SendMessage(this, Define.MessageType.Inside, null, "PositionTracker_ResetToDefault_Order");
            }
            else if (UDataGrid == parent.datagrid_fill)
            {
                Func.SendMessage(this, Define.MessageType.Inside, null, "PositionTracker_ResetToDefault_Fill");
            }

            DialogWindow resetDialogWindow = new DialogWindow(false);
            resetDialogWindow.Owner = Application.Current.MainWindow;
            resetDialogWindow.txtBlock1.Text = Func.GetResource("NewOrderBox.k514", "重启软件后整数 / 小数设定生效!").ToString().Replace("\\n", "\r\n");
            resetDialogWindow.btn_no.Visibility = Visibility.Collapsed;
            resetDialogWindow.ShowDialog();
            this.Close();
        }
        /// <summary>
        /// Saved order is colDatas order, so a later ReloadColumns still lays out entries by the
        /// grid's display order, not by this string.
        /// </summary>
        private void SaveUserColumnSetting()
        {
            try
            {
                List<string> list = new List<string>();
                foreach (var col in colDatas)
                {
                    list.Add(String.Format("{0}:{1}", col.Name, col.Check));
                }

                if (UDataGrid == parent.datagrid_spread)
                    Util.WriteString("SpreadReportModule", "SpreadReportModule_UserColumnSetting_Spread", string.Join(",", list), m_strFile);
                else if (UDataGrid == parent.datagrid_order)
                    Util.WriteString("SpreadReportModule", "SpreadReportModule_UserColumnSetting_Order", string.Join(",", list), m_strFile);
                else if (UDataGrid == parent.datagrid_fill)
                    Util.WriteString("SpreadReportModule", "SpreadReportModule_UserColumnSetting_Fill", string.Join(",", list), m_strFile);

            }
            catch (Exception excp)
            {
                Func.SystemLogger(Define.LogStatus.E, this, excp.Message + Environment.NewLine + excp.StackTrace);
            }
        }

        /// <summary>
        /// A checked header box checks every entry; unchecked or indeterminate clears every entry,
        /// then the usual delayed send follows.
        /// </summary>
        private void checkBox_all_Click(object sender, RoutedEventArgs e)
        {
            bool? check = (sender as CheckBox).IsChecked;
            if (check == true)
            {
                foreach (var col in colDatas)
                {
                    col.Check = true;
                }
            }
            else
            {
                foreach (var col in colDatas)
                {
                    col.Check = false;
                }
            }
            StartcCangeColumeShowHideTimer();
        }

        /// <summary>
        /// Sets the header box to true when all are checked, false when none are, and indeterminate
        /// (null) when mixed; an empty colDatas leaves both flags true, so it shows checked.
        /// </summary>
        private void UpdateAllCheckedStatus()
        {
            bool isAllChecked = true;
            bool isAllUnChecked = true;
            foreach (var col in colDatas)
            {
                if (col.Check == false)
                    isAllChecked = false;
                if (col.Check == true)
                    isAllUnChecked = false;
            }
            if (isAllChecked)
            {
                checkBox_all.IsChecked = true;
                return;
            }
            if (isAllUnChecked)
            {
                checkBox_all.IsChecked = false;
                return;
            }
            checkBox_all.IsChecked = null;
        }
        #endregion
    }

    /// <summary>
    /// One row of the column list: a header name and whether that column is shown. Check and Name
    /// raise PropertyChanged only when the value really changes; RowTitle always returns "" and
    /// ignores sets.
    /// </summary>
    public class ColumnData : System.ComponentModel.INotifyPropertyChanged
    {
        private bool _Check = false;
        private string _Name = "";
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)

                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        /// <summary>
        /// Sets the fields directly, so building an entry raises no change notifications.
        /// </summary>
        public ColumnData(string name, bool call)
        {
            this._Name = name;
            this._Check = call;
        }
        public string RowTitle { get { return ""; } set { } }
        /// <summary>
        /// Gets or sets a value indicating whether check.
        /// </summary>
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

        /// <summary>
        /// Gets or sets a value indicating whether name.
        /// </summary>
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
