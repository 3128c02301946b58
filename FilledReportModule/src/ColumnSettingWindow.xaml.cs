/*
 * Lets the user choose which columns of the parent's fill-detail grid are shown, and keeps that
 * choice in UserSetting.ini. Each time the window becomes visible, Reset reads the grid's columns
 * into two lists indexed by display position. On the first showing only, ReloadColumns then builds
 * the shared colDatas rows from the saved setting, or from those lists when the setting is missing
 * or too short. Checkbox clicks do not touch the grid directly: they restart a one-second,
 * one-shot timer whose callback sends colDatas in a notify message, so a burst of clicks yields
 * one message. Closing the window writes colDatas back to the file.
 */
namespace FilledReportModule
{
    using Puzzle.Predefine;
    using TCoreAPI;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using I4Framework;
    using System.Threading;
    using FilledReportModule.Views;

    /// <summary>
    /// Interaction logic for ColumnSettingWindow.xaml
    /// </summary>
    public partial class ColumnSettingWindow : Window, INotifyPropertyChanged
    {
        public FilledReportDetailView parent;
        /// <summary>
        /// The grid passed to the constructor. Btn_Click compares it with the parent's grid to
        /// decide whether to send the reset-to-default notice.
        /// </summary>
        System.Windows.Controls.DataGrid UDataGrid;
        /// <summary>
        /// Static, so every instance of this window shares the same rows, and a rebuild in one
        /// instance also replaces what any other instance shows.
        /// </summary>
        public static ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();
        /// <summary>
        /// Parallel lists indexed by column display position: header text (empty for skipped
        /// columns) and visibility. DataInitialize sizes both to the parent grid's column count
        /// before Reset fills them.
        /// </summary>
        public List<string> list_column_order = new List<string>();
        public List<bool> list_column = new List<bool>();
        /// <summary>
        /// Path of the settings file under the application root. ReloadColumns reads, and
        /// SaveUserColumnSetting writes, the same section and key in it.
        /// </summary>
        string m_strFile = I4Framework.Prop.AppRootPath + "UserSetting.ini";
        /// <summary>
        /// When this global value is "0", the column whose header equals the MatchAmount resource
        /// text is left out of every row list built here, including the saved one.
        /// </summary>
        string EnableMatchAmount = I4Framework.Func.GetAppGlobalPermanentData("Master2_EnableMatchAmount", "1");
        /// <summary>
        /// Cleared the first time the window becomes visible, so the saved setting is loaded only
        /// once. Later showings refresh the lists but keep colDatas as it is.
        /// </summary>
        private bool m_bIsFirstLoad = true;
        /// <summary>
        /// Created on the first click and reused after that.
        /// </summary>
        private Timer changeColumeShowHideTimer;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// The window is owned by the application main window and takes its icon. A "Dark" theme
        /// value swaps in the BlackWindow style. Any exception is logged rather than thrown.
        /// </summary>
        public ColumnSettingWindow(FilledReportDetailView p, System.Windows.Controls.DataGrid datagrid)
        {
            try
            {
                InitializeComponent();
                this.parent = p;
                this.UDataGrid = datagrid;
                this.DataContext = this;
                this.Owner = Application.Current.MainWindow;
                this.Icon = Application.Current.MainWindow.Icon;
                this.myDataGrid.ItemsSource = colDatas;
                this.IsVisibleChanged += ColumnSetting_IsVisibleChanged;

                if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
                {
                    this.Style = Func.GetResource("BlackWindow") as Style;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Fills both lists with one placeholder per parent grid column (empty name, visible). This
        /// lets Reset write by DisplayIndex without growing the lists.
        /// </summary>
        private void DataInitialize()
        {
            list_column_order.Clear();
            list_column.Clear();
            for (int i = 0; i < parent.dataGrid.Columns.Count; i++)
            {
                list_column_order.Add("");
                list_column.Add(true);
            }
        }

        /// <summary>
        /// Refreshes the two lists from the parent grid's current columns, then syncs the
        /// select-all box with colDatas. colDatas itself is not rebuilt here.
        /// </summary>
        public void Reset()
        {
            try
            {
                this.DataInitialize();
                if (parent != null)
                {
                    foreach (DataGridColumn column in parent.dataGrid.Columns)
                    {
                        // Only template and text columns are listed. Other column types, and
                        // columns whose header is null, empty or "NULLCOL" in any letter case,
                        // keep the empty placeholder and are skipped later.
                        if (column is DataGridTemplateColumn || column is DataGridTextColumn)
                        {
                            if (column.Header != null && column.Header.ToString().ToUpper() != "NULLCOL" && !string.IsNullOrEmpty(column.Header.ToString()))
                            {
                                // Example: a visible column shown third goes to index 2 with
                                // visibility true, whatever its position in the Columns
                                // collection.
                                int i = column.DisplayIndex;
                                list_column_order[i] = column.Header.ToString();
                                if (column.Visibility == Visibility.Visible)
                                {
                                    list_column[i] = true;
                                }
                                else
                                {
                                    list_column[i] = false;
                                }
                            }
                        }
                    }
                }
                UpdateAllCheckedStatus();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        private void ColumnSetting_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // IsVisibleChanged fires on hiding too, but only the change to visible does any
                // work.
                if (this.Visibility == Visibility.Visible)
                {
                    this.Reset();
                    if (m_bIsFirstLoad)
                    {
                        m_bIsFirstLoad = false;
                        this.ReloadColumns();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds colDatas from the grid's current state with checked columns first, each group
        /// kept in display order, then saves it. Example: display order A (visible), B (hidden), C
        /// (visible) gives rows A, C, B.
        /// </summary>
        public void SetColumnSetting()
        {
            try
            {
                this.Reset();
                colDatas.Clear();
                int addIndex = 0;
                for (int i = 0; i < this.list_column_order.Count; i++)
                {
                    var item = this.list_column_order[i];
                    if (EnableMatchAmount == "0" && item.ToString() == Func.GetResource("FilledReportModule.MatchAmount", "成交金额").ToString())
                        continue;

                    bool bChecked = false;
                    // A position with no visibility entry counts as unchecked.
                    if (this.list_column.Count - 1 >= i)
                    {
                        bChecked = this.list_column[i];
                    }
                    if (!string.IsNullOrEmpty(item))
                    {
                        if (!bChecked)
                        {
                            colDatas.Add(new ColumnData(item, bChecked));
                        }
                        else
                        {
                            // addIndex counts the checked rows placed so far. Each checked row
                            // therefore goes right after the previous one and ahead of every
                            // unchecked row.
                            colDatas.Insert(addIndex, new ColumnData(item, bChecked));
                            addIndex++;
                        }
                    }
                }
                this.SaveUserColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        //从配置读取
        private void ReloadColumns()
        {
            // The saved format is "Name:True,Name:False", as written by SaveUserColumnSetting.
            // When it is used, entries come in saved order and override the grid's own order and
            // visibility.
            try
            {
                string value = "";
                // A missing file leaves value empty, which takes the fallback branch.
                if (System.IO.File.Exists(m_strFile))
                {
                    value = Util.ReadString("FilledReportModule", "FilledReportModule_UserColumnSetting", "", m_strFile);
                }
                string[] values = null;
                if (!string.IsNullOrEmpty(value))
                {
                    values = value.Split(',');
                }
                // An empty value, or fewer entries than the list has columns, falls back to the
                // grid's current order and visibility.
                if (string.IsNullOrEmpty(value) || values.Count() < this.list_column_order.Count(x => !string.IsNullOrEmpty(x) && !(EnableMatchAmount == "0" && x == Func.GetResource("FilledReportModule.MatchAmount", "成交金额").ToString())))
                {
                    colDatas.Clear();
                    // Unlike SetColumnSetting, this fallback keeps plain display order and does
                    // not move checked rows first.
                    for (int i = 0; i < this.list_column_order.Count; i++)
                    {
                        var item = this.list_column_order[i];
                        if (EnableMatchAmount == "0" && item.ToString() == Func.GetResource("FilledReportModule.MatchAmount", "成交金额").ToString())
                            continue;

                        bool bChecked = false;
                        if (this.list_column.Count - 1 >= i)
                        {
                            bChecked = this.list_column[i];
                        }
                        if (!string.IsNullOrEmpty(item))
                        {
                            colDatas.Add(new ColumnData(item, bChecked));
                        }
                    }
                }
                else
                {
                    colDatas.Clear();
                    foreach (var item in values)
                    {
                        // The text before the first colon is the name, and the text between the
                        // first and any second colon is the state.
                        var name = item.Split(':')[0];
                        if (EnableMatchAmount == "0" && name.ToString() == Func.GetResource("FilledReportModule.MatchAmount", "成交金额").ToString())
                            continue;

                        // Only the exact text "True", which bool.ToString produces, counts as
                        // checked. Any other text is unchecked.
                        var check = item.Split(':')[1] == "True" ? true : false;
                        colDatas.Add(new ColumnData(name, check));
                    }
                }
                UpdateAllCheckedStatus();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        public override void OnApplyTemplate()
        {
            // Hooks the template's close button and title bar by part name. If the template lacks
            // either part, that handler is simply not attached.
            var btnClose = this.GetTemplateChild("PART_Close") as System.Windows.Controls.Button;
            if (btnClose != null)
            {
                btnClose.Click += btn_close_Click;
            }
            var bdrTitleBar = this.GetTemplateChild("PART_TITLEBAR") as System.Windows.Controls.Border;
            if (bdrTitleBar != null)
            {
                bdrTitleBar.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging the title bar with the left button moves the window.
            this.DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Saving before Close keeps the file in step with the rows the user just edited.
            this.SaveUserColumnSetting();
            this.Close();
        }

        /// <summary>
        /// Runs after the clicked box has toggled. If no row is left checked, the clicked box is
        /// set back to checked. The select-all state is then refreshed and the delayed notify is
        /// restarted.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var checkbox = sender as System.Windows.Controls.CheckBox;

                bool bSureChecked = false;
                foreach (var item in colDatas)
                {
                    if (item.Check)
                    {
                        bSureChecked = true;
                        break;
                    }
                }
                if (!bSureChecked)
                {
                    checkbox.IsChecked = true;
                }
                this.UpdateAllCheckedStatus();
                this.StartcCangeColumeShowHideTimer();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        
        /// <summary>
        /// The tag comes from whichever button or checkbox raised the click. Tag "1" only shows a
        /// restart notice and leaves the window open. Any other tag sends the reset-to-default
        /// notice (when the grid given to this window is the parent's grid), shows a notice and
        /// closes the window.
        /// </summary>
        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            string tag = "";
            if (sender is System.Windows.Controls.Button)
            {
                tag = (sender as System.Windows.Controls.Button).Tag.ToString();
            }
            else if(sender is System.Windows.Controls.CheckBox)
            {
                tag = (sender as System.Windows.Controls.CheckBox).Tag.ToString();
            }

            var p = this.parent;

            if (tag == "1")
            {
                DialogWindow m_optionDialog = new DialogWindow(false)
                {
                    Owner = System.Windows.Application.Current.MainWindow,
                    txtBlock1 = { Text = Func.GetResource("NewOrderBox.k513", "重启软件后生效!").ToString().Replace("\\n", "\r\n") },
                    btn_no = { Visibility = Visibility.Collapsed }
                };
                m_optionDialog.ShowDialog();
                return;
            }
            else
            {
                if (this.UDataGrid == p.dataGrid)
                {
                    Func.SendMessage(this, Define.MessageType.Notify, null, "PositionTracker_ResetToDefault");
                }
                DialogWindow m_optionDialog = new DialogWindow(false)
                {
                    Owner = System.Windows.Application.Current.MainWindow,
                    txtBlock1 = { Text = Func.GetResource("NewOrderBox.k514", "重启软件后整数 / 小数设定生效!").ToString().Replace("\\n", "\r\n") },
                    btn_no = { Visibility = Visibility.Collapsed }
                };
                m_optionDialog.ShowDialog();
            }
            this.Close();
        }
        /// <summary>
        /// 保存用户设置
        /// </summary>
        private void SaveUserColumnSetting()
        {
            try
            {
                // Writes one "Name:Check" entry per row in colDatas order, joined by commas, for
                // example "Price:True,Qty:False". ReloadColumns parses this form back.
                var sets = new List<string>();
                foreach (var item in colDatas)
                {
                    sets.Add(string.Format("{0}:{1}", item.Name, item.Check));
                }
                Util.WriteString("FilledReportModule", "FilledReportModule_UserColumnSetting", string.Join(",", sets), m_strFile);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        private void StartcCangeColumeShowHideTimer()
        {
            try
            {
                // A period of 0 makes the timer fire once. Each later call restarts the one-second
                // wait, so several clicks less than a second apart lead to a single send.
                if (changeColumeShowHideTimer == null)
                {
                    changeColumeShowHideTimer = new Timer(DoChangeColumnShowHide, null, 1000, 0);
                }
                else
                {
                    changeColumeShowHideTimer.Change(1000, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread one second after the last restart. The message name ends
        /// with the parent's hash code, tying it to that view, and the payload is the colDatas
        /// collection itself.
        /// </summary>
        void DoChangeColumnShowHide(object state)
        {
            Func.SendMessage(this, Define.MessageType.Notify, colDatas, "FilledReportModule_ChangeColumnShowHide" + parent.GetHashCode().ToString());
        }

        /// <summary>
        /// Sets every row to the select-all box's new state, treating an indeterminate (null) state
        /// as unchecked. Each changed row raises its own change event before the delayed notify is
        /// restarted.
        /// </summary>
        private void checkBox_all_Click(object sender, RoutedEventArgs e)
        {
            var checked_status = (sender as System.Windows.Controls.CheckBox).IsChecked;
            if (checked_status == true)
            {
                foreach (var item in colDatas)
                {
                    item.Check = true;
                }
            }
            else
            {
                foreach (var item in colDatas)
                {
                    item.Check = false;
                }
            }
            StartcCangeColumeShowHideTimer();
        }

        /// <summary>
        /// Sets the select-all box three ways: true when every row is checked, false when none is,
        /// and null (indeterminate) when they are mixed. With no rows both flags stay true, so the
        /// box shows checked.
        /// </summary>
        private void UpdateAllCheckedStatus()
        {
            bool all_checked = true;
            bool all_un_checked = true;
            foreach (var item in colDatas)
            {
                if (!item.Check)
                {
                    all_checked = false;
                }
                if (item.Check)
                {
                    all_un_checked = false;
                }
            }
            if (all_checked)
            {
                checkBox_all.IsChecked = true;
                return;
            }
            if (all_un_checked)
            {
                checkBox_all.IsChecked = false;
                return;
            }
            checkBox_all.IsChecked = null;
        }
    }
}
