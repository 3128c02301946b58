/*
 * Lets the user pick which columns of the parent quote window's DataGrid are shown, listing them
 * as ColumnData rows in this window's own grid. Each time the window becomes visible, Reset reads
 * the parent's columns by DisplayIndex into parallel order and visibility lists, then
 * ReloadColumns fills the row list, either from the saved "Name:True,Name2:False" string in
 * UserSetting.ini or from the live columns. Checkbox handlers change the rows and publish a
 * comma-separated string of 1/0 digits as the "StockQuote_ColumnVisible" app property, followed by
 * an event message of the same name. The row list is written back to the ini file on close, on
 * reset and from SetColumnSetting.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.ObjectModel;
using static I4Framework.Define;
using System.IO;

namespace StockQuote.Views
{
    /// <summary>
    /// DataGridColumnsView.xaml 的互動邏輯
    /// </summary>
    public partial class DataGridColumnsView : Window
    {
        /// <summary>
        /// Source of the columns; Reset, btn_reset_Click and Initial all read parent.PART_DataGrid,
        /// so it must be set before the window is shown.
        /// </summary>
        public StockQuoteView parent;

        public DataGridColumnsView(StockQuoteView mainwindow)
        {
            InitializeComponent();
            parent = mainwindow;
            this.Icon = System.Windows.Application.Current.MainWindow.Icon;

            // Binding to the collection itself means every later Clear, Add or Insert on
            // m_arrColumnData shows up in the grid without rebinding.
            myDataGrid.ItemsSource = m_arrColumnData;

            this.IsVisibleChanged += ColumnSettingWindow_IsVisibleChanged;

            // Only the exact string "Dark" swaps in the dark window style; any other value keeps
            // the default style.
            object APPExtendedResources = I4Framework.Func.GetAppCommonProperty("AppExtendedResources", "");
            if (APPExtendedResources.ToString() == "Dark")
            {
                this.Style = I4Framework.Func.GetResource("BlackWindow") as System.Windows.Style;
            }
          
        }

        /// <summary>
        /// Rows shown to the user, in the order they are saved to the ini file.
        /// </summary>
        ObservableCollection<ColumnData> m_arrColumnData = new ObservableCollection<ColumnData>();
        /// <summary>
        /// Header text per DisplayIndex slot; an empty string marks a slot to skip (another column
        /// type or the "合约" column).
        /// </summary>
        List<string> m_arrColumnOrder = new List<string>();
        /// <summary>
        /// Visibility per DisplayIndex slot, kept the same length as m_arrColumnOrder.
        /// </summary>
        List<bool> m_arrColumn = new List<bool>();
        /// <summary>
        /// Ini file under the application root that holds the "StockQuote_UserColumnSetting" key.
        /// </summary>
        private string m_strFile = I4Framework.Prop.AppRootPath + @"UserSetting.ini";
        /// <summary>
        /// Visibility per header; its values, not the row list, feed the digit string in
        /// CheckBox_Click.
        /// </summary>
        public Dictionary<string, bool> m_dicColumnIsCheck = new Dictionary<string, bool>();

        /// <summary>
        /// Sizes both lists to the parent's column count, filled with "" and true, so Reset can
        /// assign by DisplayIndex without going out of range.
        /// </summary>
        private void Initial()
        {
            m_arrColumnOrder.Clear();
            m_arrColumn.Clear();
            m_dicColumnIsCheck.Clear();
            for (int index = 0; index < parent.PART_DataGrid.Columns.Count; index++)
            {
                m_arrColumnOrder.Add("");
                m_arrColumn.Add(true);
            }
        }
        /// <summary>
        /// Rebuilds the slot lists and the dictionary from the parent grid's current state.
        /// </summary>
        private void Reset()
        {
            try
            {
                Initial();
                foreach (System.Windows.Controls.DataGridColumn column in parent.PART_DataGrid.Columns)
                {
                    if (column is System.Windows.Controls.DataGridTemplateColumn || column is System.Windows.Controls.DataGridTextColumn)
                    {
                        // DisplayIndex rather than collection position is used, so the lists
                        // follow the order the user sees.
                        int index = column.DisplayIndex;

                        // Example: with "合约" at DisplayIndex 0, slot 0 stays "" and every later
                        // loop skips it.
                        if (column.Header != null && column.Header.ToString() != "合约")
                        {
                            m_arrColumnOrder[index] = column.Header.ToString();

                            if (column.Visibility == Visibility.Visible)
                            {
                                m_arrColumn[index] = true;
                            }
                            else
                            {
                                m_arrColumn[index] = false;
                            }
                            m_dicColumnIsCheck[column.Header.ToString()] = m_arrColumn[index];

                        }
                    }
                }
                // Announces the column-visibility event without changing the stored property
                // first.
                I4Framework.Func.SendMessage(this, MessageType.Event, null, "StockQuote_ColumnVisible");
                
                UpdateAllCheckedStatus();
            }
            catch (Exception ex)
            {
                StockQuoteModule.WriteLog("Reset() " + ex.ToString(), true);
            }
        }

        private void ColumnSettingWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                //欄位設定
                if (this.Visibility == Visibility.Visible)
                {
                    // Reset must run first: ReloadColumns uses the slot lists that Reset fills.
                    Reset();
                    ReloadColumns();
                }
            }
            catch (Exception ex)
            {
                StockQuoteModule.WriteLog("ColumnSettingWindow_IsVisibleChanged() " + ex.ToString(), true);
            }
        }

        /// <summary>
        /// Builds the rows with all visible columns first, in display order, and hidden ones after.
        /// Example: A visible, B hidden, C visible gives A, C, B. The result is then saved.
        /// </summary>
        public void SetColumnSetting()
        {
            try
            {
                Reset();

                m_arrColumnData.Clear();
                int visibleCount = 0;
                for (int index = 0; index < m_arrColumnOrder.Count; index++)
                {
                    string name = m_arrColumnOrder[index];
                    bool visible = false;
                    if (m_arrColumn.Count - 1 >= index)
                    {
                        visible = m_arrColumn[index];
                    }

                    if (string.IsNullOrEmpty(name) == false)
                    {
                        if (visible == false)//不顯示的欄位，加在最後
                            m_arrColumnData.Add(new ColumnData(name, visible));
                        else//顯示的欄位，依序插入前面
                        {
                            // visibleCount is the insert point just past the last visible row, so
                            // visible columns keep their relative order ahead of the hidden ones.
                            m_arrColumnData.Insert(visibleCount, new ColumnData(name, visible));
                            visibleCount++;
                        }
                    }
                }

                SaveUserColumnSetting();
            }
            catch (Exception ex)
            {
                StockQuoteModule.WriteLog($"ReloadColumns() {ex}", true);
            }
        }

        /// <summary>
        /// Chooses between the saved setting and the live columns, then syncs the select-all box.
        /// </summary>
        private void ReloadColumns()
        {
            try
            {
                var userColumnSetting = "";
                if (System.IO.File.Exists(m_strFile))
                {
                    userColumnSetting = TCoreAPI.Util.ReadString("StockQuote", "StockQuote_UserColumnSetting", "", m_strFile, "utf-8");
                }

                string[] arrUserColumn = null;
                if (string.IsNullOrEmpty(userColumnSetting) == false)
                {
                    arrUserColumn = userColumnSetting.Split(',');
                }

                // Example: 10 slots, one of them skipped, gives a threshold of 9. A saved string
                // with 8 entries falls back to the live columns; one with 9 entries is used.
                if (string.IsNullOrEmpty(userColumnSetting) || arrUserColumn.Count() < m_arrColumnOrder.Count - 1)
                {
                    m_arrColumnData.Clear();
                    for (int index = 0; index < m_arrColumnOrder.Count; index++)
                    {
                        string name = m_arrColumnOrder[index];
                        bool visible = false;
                        if (m_arrColumn.Count - 1 >= index)
                        {
                            visible = m_arrColumn[index];
                        }

                        if (string.IsNullOrEmpty(name) == false)
                        {
                            m_arrColumnData.Add(new ColumnData(name, visible));
                        }
                    }
                }
                else
                {
                    m_arrColumnData.Clear();

                    foreach (var userdata in arrUserColumn)
                    {
                        string name = userdata.Split(':')[0];
                        // Only "True", as written by bool.ToString in SaveUserColumnSetting,
                        // counts as visible; anything else is hidden.
                        bool visible = userdata.Split(':')[1] == "True" ? true : false;

                        m_arrColumnData.Add(new ColumnData(name, visible));

                    }

                }
                UpdateAllCheckedStatus();

            }
            catch (Exception ex)
            {
                StockQuoteModule.WriteLog($"ReloadColumns() {ex}", true);
            }
        }

        /// <summary>
        /// Copies one row checkbox's state into its row and the dictionary, then publishes the full
        /// digit string.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox me = sender as CheckBox;

                bool isChecked = false;

                List<int> arrColumnCheck = new List<int>();

                // When no row is marked visible at this point, the clicked box is forced back to
                // checked before its state is copied below.
                foreach (ColumnData item in m_arrColumnData)
                {
                    if (item.Visible == true)
                    {
                        isChecked = true;
                        break;
                    }
                }

                if (isChecked == false)
                {
                    me.IsChecked = true;
                }

                CheckBox cb = sender as CheckBox;
                // The checkbox Tag holds the column header, used to find the matching row by name.
                String str = cb.Tag.ToString();

                foreach (ColumnData item in m_arrColumnData)
                {
                    if (item.Name == str)
                    {
                        item.Visible = cb.IsChecked == true;

                        if (item.Visible == true)
                        {
                            m_dicColumnIsCheck[item.Name] = true;
                        }
                        else
                        {
                            m_dicColumnIsCheck[item.Name] = false;
                        }

                        break;
                    }
                }

                // The string always begins with a 1 that no dictionary entry stands for; the
                // following digits come in the dictionary's enumeration order.
                arrColumnCheck.Add(1);
                foreach (bool value in m_dicColumnIsCheck.Values)
                {
                    if (value == true)
                    {
                        arrColumnCheck.Add(1);
                    }
                    else
                    {
                        arrColumnCheck.Add(0);
                    }
                }

                I4Framework.Func.SetAppCommonProperty("StockQuote_ColumnVisible", string.Join(",", arrColumnCheck));                
                I4Framework.Func.SendMessage(this, MessageType.Event, null, "StockQuote_ColumnVisible");
                UpdateAllCheckedStatus();
            }
            catch (Exception ex)
            {
                StockQuoteModule.WriteLog("CheckBox_Click() " + ex.ToString(), true);
            }
        }

        /// <summary>
        /// Both template parts are optional; each handler is attached only when its part exists in
        /// the applied style.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button Close = this.GetTemplateChild("PART_Close") as Button;
                if (Close != null)
                {
                    Close.Click += Close_Click;
                }

                Border titleBar = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (titleBar != null)
                {
                    titleBar.MouseLeftButtonDown += Border_MouseLeftButtonDown;
                }
            }
            catch (Exception ex)
            {
                StockQuoteModule.WriteLog($"OnApplyTemplate() {ex}", true);
            }
        }

        /// <summary>
        /// Lets the user drag the window by its custom title bar.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Saves before closing, so check changes made since the last save reach the ini file.
            SaveUserColumnSetting();
            this.Close();
        }

        /// <summary>
        /// Marks every column visible and publishes one "1" per parent column, with no extra
        /// leading digit. It then rebuilds the rows from the parent headers, saves them, reloads
        /// from the file just written and closes.
        /// </summary>
        private void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<string> arrColumnCheck = new List<string>();
                for (int index = 0; index < parent.PART_DataGrid.Columns.Count; index++)
                {
                    arrColumnCheck.Add("1");
                }

                I4Framework.Func.SetAppCommonProperty("StockQuote_ColumnVisible", string.Join(",", arrColumnCheck));
                I4Framework.Func.SendMessage(this, MessageType.Event, null, "StockQuote_ColumnVisible");

                foreach (ColumnData item in m_arrColumnData)
                {
                    item.Visible = true;
                }
                m_arrColumnData.Clear();
                foreach (System.Windows.Controls.DataGridColumn column in parent.PART_DataGrid.Columns)
                {
                    if (column is System.Windows.Controls.DataGridTemplateColumn || column is System.Windows.Controls.DataGridTextColumn)
                    {
                        int index = column.DisplayIndex;
                        // Slots are overwritten by index, not cleared first, so a slot not matched
                        // here keeps its earlier header.
                        if (column.Header.ToString() != "合约")
                        {
                            m_arrColumnOrder[index] = column.Header.ToString();
                        }
                    }
                }

                foreach (var name in m_arrColumnOrder)
                {
                    if (string.IsNullOrEmpty(name) == false)
                    {
                        m_arrColumnData.Add(new ColumnData(name, true));
                    }
                }

                SaveUserColumnSetting();

                // Reads back the string just saved, so the rows come from the file and the
                // select-all box is resynced.
                ReloadColumns();

                Close();
            }
            catch (Exception ex)
            {
                StockQuoteModule.WriteLog($"btn_reset_Click() {ex}", true);
            }
        }

        /// <summary>
        /// Writes the rows as comma-joined "Name:Visible" pairs, in list order, under the
        /// "StockQuote" section.
        /// </summary>
        private void SaveUserColumnSetting()
        {
            try
            {

                List<string> saveData = new List<string>();
                foreach (var col in m_arrColumnData)
                {
                    saveData.Add($"{col.Name}:{col.Visible}");
                }

                TCoreAPI.Util.WriteString("StockQuote", "StockQuote_UserColumnSetting", string.Join(",", saveData), m_strFile, "utf-8");
            }
            catch (Exception ex)
            {
                StockQuoteModule.WriteLog($"btn_reset_Click() {ex}", true);
            }
        }

        /// <summary>
        /// Sets every row and dictionary entry to the select-all box's state. The published string
        /// is a leading 1 plus one digit per row, in row order. Nothing is saved here; the file is
        /// updated on close.
        /// </summary>
        private void checkBox_all_Click(object sender, RoutedEventArgs e)
        {

            List<int> arrColumnCheck = new List<int>();
            arrColumnCheck.Add(1);

            if ((sender as CheckBox).IsChecked == true)
            {
                foreach (string key in m_dicColumnIsCheck.Keys.ToList())
                {
                    m_dicColumnIsCheck[key] = true;
                }

                foreach (ColumnData item in m_arrColumnData)
                {
                    item.Visible = true;
                    arrColumnCheck.Add(1);
                }
            }
            else
            {
                foreach (string key in m_dicColumnIsCheck.Keys.ToList())
                {
                    m_dicColumnIsCheck[key] = false;
                }

                foreach (ColumnData item in m_arrColumnData)
                {
                    item.Visible = false;
                    arrColumnCheck.Add(0);
                }

            }


            I4Framework.Func.SetAppCommonProperty("StockQuote_ColumnVisible", string.Join(",", arrColumnCheck));
            I4Framework.Func.SendMessage(this, MessageType.Event, null, "StockQuote_ColumnVisible");


        }

        /// <summary>
        /// Sets the select-all box to three states: checked when every row is visible, unchecked
        /// when none is, and indeterminate (null) when mixed. An empty list leaves both flags true,
        /// so the box is checked.
        /// </summary>
        private void UpdateAllCheckedStatus()
        {
            bool bAllChecked = true;
            bool bAllUnChecked = true;
            foreach (ColumnData item in m_arrColumnData)
            {
                if (item.Visible == false)
                {
                    bAllChecked = false;
                }
                if (item.Visible == true)
                {
                    bAllUnChecked = false;
                }
            }
            //如果全部是打勾的 = 全選
            if (bAllChecked == true)
            {
                checkBox_all.IsChecked = true;
            }
            else if (bAllUnChecked == true)
            {
                checkBox_all.IsChecked = false;
            }
            else
            {
                checkBox_all.IsChecked = null;
            }

        }

    }
}
