/*
 * Column chooser window for one of the two position grids of PositionAnalyzerView. On load it
 * rebuilds ColumnData from the grid's columns in display order and applies the visibility saved in
 * UserSetting.ini; the checkboxes then change both the row models and the grid columns directly.
 * Visibility is stored in two places: comma-joined Name:True pairs per grid in UserSetting.ini,
 * and semicolon-joined pairs under a Sim or non-Sim key in GlobalDefine.USER_SETTING_PATH. Reset
 * must run before list_column_order and list_column_check are read, because it refills both from
 * the grid.
 */
using I4Framework;
using Puzzle.Interfaces.Infrastructure;
using PositionAnalyzer.Utilities;
using PositionAnalyzer.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;

namespace PositionAnalyzer.Views
{
    public partial class DataGridColumnsView : Window
    {
        /// <summary>
        /// Captured once when the class is first used, so PositionAnalyzerModule.OnInitialized must
        /// already have set the logger.
        /// </summary>
        private static readonly ICommonLogs commonLogs = PositionAnalyzerModule.m_objCommonLogs;

        /// <summary>
        /// Rows shown by the window, bound through DataContext. After SetColumnSetting runs,
        /// visible columns come first.
        /// </summary>
        public  ObservableCollection<ColumnInfoViewModel> ColumnData { get; set; }

        private readonly DataGrid m_objGrid;
        private readonly PositionAnalyzerView parent;

        /// <summary>
        /// Parallel lists indexed by a column's DisplayIndex. The first holds the header text, left
        /// empty for excluded columns; the second holds whether that column is visible.
        /// </summary>
        public List<string> list_column_order = new List<string>();
        public List<bool> list_column_check = new List<bool>();

        /// <summary>
        /// Per-grid layout file in the application root. LoadColumn reads it and
        /// SaveUserColumnSetting writes it.
        /// </summary>
        private readonly string m_strFile = Prop.AppRootPath + @"UserSetting.ini";

        /// <summary>
        /// Chooses between the Sim and non-Sim keys when writing to USER_SETTING_PATH.
        /// </summary>
        private readonly bool m_bIsSim;
        private readonly IEventPlatform m_objColumnVisibleEventPlatform;
        public DataGridColumnsView(PositionAnalyzerView p, DataGrid objGrid, bool bIsSim)
        {
            InitializeComponent();
            // Channel fetched by name. It is published without a payload after a single-column
            // toggle or a reset.
            m_objColumnVisibleEventPlatform = PositionAnalyzerModule.m_objEventPlatformFactory.FetchEventPlatform("PositionAnalyzer.ColumnVisibleChanged");

            m_objGrid = objGrid;
            m_bIsSim = bIsSim;

            ColumnData = new ObservableCollection<ColumnInfoViewModel>();

            // ColumnData is created before this line, so the XAML bindings find a collection as
            // soon as they resolve against the window.
            DataContext = this;

            this.Icon = Application.Current.MainWindow.Icon;

            // Settings are loaded after the visual tree exists, because UpdateAllCheckedStatus
            // sets checkBox_all.
            Loaded += DataGridColumnsView_Loaded;

            parent = p;

            // 設定視窗樣式
            string theme = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();
            // Only the exact value "Dark" applies the BlackWindow style; any other value keeps the
            // default window style.
            if (theme == "Dark")
            {
                Style = Func.GetResource("BlackWindow") as Style;
            }
        }

        private void DataGridColumnsView_Loaded(object sender, RoutedEventArgs e)
        {
            LoadColumn();
            // The handler detaches after its first run, so a later Loaded event does not rebuild
            // ColumnData over the user's changes.
            Loaded -= DataGridColumnsView_Loaded;
        }

        /// <summary> Clear()後須呼叫Reset()再呼叫SetColumnSetting() </summary>
        private void Reset()
        {
            try
            {
                list_column_order.Clear();
                list_column_check.Clear();

                // Both lists are pre-sized to the column count with "" and true so any
                // DisplayIndex can be assigned directly. Slots for skipped columns keep "" and are
                // dropped by the callers.
                for (int i = 0; i < m_objGrid.Columns.Count; i++)
                {
                    string strOrder = "";
                    bool bIsCheck = true;

                    list_column_order.Add(strOrder);
                    list_column_check.Add(bIsCheck);
                }

                if (parent != null)
                {
                    foreach (DataGridColumn item in m_objGrid.Columns)
                    {
                        // Only text columns and template columns with a header are listed, minus
                        // those that IsForbidName rejects. Example: DisplayIndex 0 "Symbol"
                        // visible, 1 the delete column, 2 "Qty" collapsed gives order
                        // ["Symbol","","Qty"] and check [true,true,false].
                        if (item is DataGridTextColumn || (item is DataGridTemplateColumn && item.Header != null))
                        {
                            if (!IsForbidName(item.Header.ToString()))
                            {
                                int intIndex = item.DisplayIndex;

                                list_column_order[intIndex] = item.Header.ToString();
                                if (item.Visibility == Visibility.Visible)
                                {
                                    list_column_check[intIndex] = true;
                                }
                                else
                                {
                                    list_column_check[intIndex] = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary> 放在最後一個執行 </summary>
        public void SetColumnSetting()
        {
            try
            {
                // Rebuilds from the grid's current state, which discards any row edits not yet
                // applied to the grid.
                Reset();
                ColumnData.Clear();

                int progressLen = 0;
                for (int i = 0; i < list_column_order.Count; i++)
                {
                    string strName = list_column_order[i];
                    bool boolVisible = false;
                    // The lists are filled to equal length by Reset; this guard only treats a
                    // missing check entry as hidden.
                    if (list_column_check.Count - 1 >= i)
                    {
                        boolVisible = list_column_check[i];
                    }

                    // Hidden rows are appended, while visible ones are inserted at progressLen, so
                    // visible columns come first and keep their display order. Example: A visible,
                    // B hidden, C visible gives [A], then [A,B], then [A,C,B].
                    if (!string.IsNullOrEmpty(strName))
                    {
                        if (!boolVisible)
                        {
                            ColumnData.Add(new ColumnInfoViewModel(strName, boolVisible));

                        }
                        else
                        {
                            // 把visible的插在invisible上前面, 這樣建出來的order才是一對一
                            ColumnData.Insert(progressLen, new ColumnInfoViewModel(strName, boolVisible));
                            progressLen++;
                        }
                    }
                }

                // The rebuilt rows are written straight to UserSetting.ini.
                SaveUserColumnSetting();
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary> 載入主畫面的欄位設定 </summary>

        private void LoadColumn()
        {
            try
            { 

                string strData = null;
                // The grid reference chooses the key. For a grid that is neither dataGrid_Position
                // nor dataGrid_SimPosition, strData stays null and only the grid's own visibility
                // is shown.
                if (m_objGrid == parent.dataGrid_Position)
                {
                    if (System.IO.File.Exists(m_strFile))
                    {

                        strData = Util.ReadString("PositionAnalyzer", "PositionAnalyzer_UserOnPositionColumnSetting", "", m_strFile, "utf-8", 1024);
                    }
                }
                else if (m_objGrid == parent.dataGrid_SimPosition)
                {
                    if (System.IO.File.Exists(m_strFile))
                    {
                        strData = Util.ReadString("PositionAnalyzer", "PositionAnalyzer_UserOnSimPositionColumnSetting", "", m_strFile, "utf-8", 1024);
                    }
                }

                ColumnData.Clear();

                Reset();

                // Maps header text to its row so that saved entries can be applied by name. With
                // duplicate headers, the map keeps the last row while both rows stay in
                // ColumnData.
                Dictionary<string, ColumnInfoViewModel> dicName = new Dictionary<string, ColumnInfoViewModel>();

                for (int i = 0; i < list_column_order.Count; i++)
                {
                    string strName = list_column_order[i];
                    bool boolVisible = false;
                    if (list_column_check.Count - 1 >= i)
                    {
                        boolVisible = list_column_check[i];
                    }

                    // 防呆確定有此欄位在寫入
                    if (!string.IsNullOrEmpty(strName))
                    {
                        dicName[strName] = new ColumnInfoViewModel(strName, boolVisible);
                        ColumnData.Add(dicName[strName]);

                    }
                }




                // Entries have the form Name:True or Name:False. Unknown names are ignored and any
                // text other than "True" means hidden. An entry without a colon throws into the
                // catch below, leaving earlier entries applied. Only the row models change here;
                // grid columns keep their current visibility.
                if (!String.IsNullOrEmpty(strData))
                {
                    string[] arrColumns = strData.Split(',');

                    foreach (string strColumn in arrColumns)
                    {
                        string strColumnName = strColumn.Split(':')[0];
                        bool boolColumnVisible = strColumn.Split(':')[1] == "True" ? true : false;

                        if (dicName.ContainsKey(strColumnName))
                        {
                            dicName[strColumnName].Visible = boolColumnVisible;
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
        /// Returns true for headers equal to the localized PositionAnalyzer.Delete or
        /// PositionAnalyzer.Transcation strings. Those columns never appear in the chooser.
        /// </summary>
        private bool IsForbidName(string strName)
        {
            if (strName == PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.Delete") ||
                strName == PositionAnalyzerModule.m_objLanguageSupport.GetString("PositionAnalyzer.Transcation"))
            {
                return true;
            }

            return false;
        }

        #region CheckBox
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The checkbox Tag carries the header text of the column it controls.
                CheckBox objCheckBox = sender as CheckBox;
                bool boolIsCheck = false;

                foreach (ColumnInfoViewModel item in ColumnData)
                {
                    if (item.Visible)
                    {
                        boolIsCheck = true;
                        break;
                    }
                }

                // When no row in ColumnData is visible at this point, the clicked box is forced
                // back to checked, so the last shown column cannot be hidden from here.
                if (!boolIsCheck)
                {
                    objCheckBox.IsChecked = true;
                }

                int intIndex = 0;

                if (m_objGrid != null)
                {
                    foreach (DataGridColumn item in m_objGrid.Columns)
                    {
                        if (item is DataGridTextColumn || (item is DataGridTemplateColumn && item.Header != null))
                        {
                            if (!IsForbidName(item.Header.ToString()))
                            {
                                // The grid column is matched by header text, and the first match
                                // wins.
                                if (item.Header.ToString() == objCheckBox.Tag.ToString())
                                {
                                    intIndex = m_objGrid.Columns.IndexOf(item);
                                    m_objGrid.Columns[intIndex].Visibility = (objCheckBox.IsChecked == true) ? Visibility.Visible : Visibility.Collapsed;
                                    break;
                                }
                            }
                        }
                    }
                }




                // The full list of Name:Visible pairs, joined with semicolons, replaces the stored
                // value under the Sim or non-Sim key.
                List<string> columnVisibles = new List<string>();
                foreach (ColumnInfoViewModel item in ColumnData)
                {
                    if (item.Name == objCheckBox.Tag.ToString())
                    {
                        item.Visible = (objCheckBox.IsChecked == true) ? true : false;
                    }

                    columnVisibles.Add(string.Format("{0}:{1}", item.Name, item.Visible));
                }

                string strkey;

                if (m_bIsSim)
                {
                    strkey = "SimPositionColumnVisible";
                }
                else
                {
                    strkey = "PositionColumnVisible";
                }

                TCoreAPI.Util.WriteString("PositionAnalyzer", strkey, string.Join(";", columnVisibles), GlobalDefine.USER_SETTING_PATH, "utf-8");

                // Notifies listeners of the change only after the new visibility has been written.
                m_objColumnVisibleEventPlatform.Publish();

                // set check all status
                UpdateAllCheckedStatus();
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region Button

        /// <summary>
        /// Hooks the custom template's close button and title bar. Parts missing from the template
        /// are ignored.
        /// </summary>
        public override void OnApplyTemplate()
        {
            var objBtnClose = GetTemplateChild("PART_Close") as Button;
            var objBorder = GetTemplateChild("PART_TITLEBAR") as Border;

            if (objBtnClose != null)
            {
                objBtnClose.Click += objBtnClose_Click;
            }

            if (objBorder != null)
            {
                objBorder.MouseLeftButtonDown += objBorder_MouseLeftButtonDown;
            }
        }

        private void objBtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Saves to UserSetting.ini before closing, so closing through the template button
            // keeps the current rows.
            SaveUserColumnSetting();
            Close();
        }

        private void objBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }



        /// <summary>
        /// Makes every row visible, and every grid column with a header, including the columns
        /// IsForbidName rejects. It then stores the lists, notifies listeners, and lets
        /// SetColumnSetting rebuild the rows from the grid and save UserSetting.ini before the
        /// window closes.
        /// </summary>
        private void OnResetColumn(object sender, RoutedEventArgs e)
        {
            List<string> columnVisibles = new List<string>();
            for (int i = 0; i < ColumnData.Count; i++)
            {
                ColumnData[i].Visible = true;
                columnVisibles.Add(string.Format("{0}:{1}", ColumnData[i].Name, true));
            }

            for (int i = 0; i < m_objGrid.Columns.Count; i++)
            {
                if (m_objGrid.Columns[i].Header != null)
                {
                    m_objGrid.Columns[i].Visibility = Visibility.Visible;
                }
            }


            string strkey;

            if (m_bIsSim)
            {
                strkey = "SimPositionColumnVisible";
            }
            else
            {
                strkey = "PositionColumnVisible";
            }

            TCoreAPI.Util.WriteString("PositionAnalyzer", strkey, string.Join(";", columnVisibles), GlobalDefine.USER_SETTING_PATH, "utf-8");

            m_objColumnVisibleEventPlatform.Publish();
            SetColumnSetting();
            Close();
            // set check all status
            UpdateAllCheckedStatus();
        }
        #endregion Button

        /// <summary>
        /// Pairs are joined with commas in ColumnData order, the format LoadColumn parses. A grid
        /// that is neither of the parent's two grids writes nothing, and failures go to the system
        /// logger instead of commonLogs.
        /// </summary>
        private void SaveUserColumnSetting()
        {
            try
            {
                // 設定檔UserSetting同步顯示欄位
                List<string> columnVisibles = new List<string>();
                foreach (ColumnInfoViewModel item in ColumnData)
                {
                    columnVisibles.Add(string.Format("{0}:{1}", item.Name, item.Visible));
                }

                if (m_objGrid == parent.dataGrid_Position)
                {
                    TCoreAPI.Util.WriteString("PositionAnalyzer", "PositionAnalyzer_UserOnPositionColumnSetting", string.Join(",", columnVisibles), m_strFile, "utf-8");
                }
                else if (m_objGrid == parent.dataGrid_SimPosition)
                {
                    TCoreAPI.Util.WriteString("PositionAnalyzer", "PositionAnalyzer_UserOnSimPositionColumnSetting", string.Join(",", columnVisibles), m_strFile, "utf-8");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 全選/取消全選
        /// </summary>
        private void checkBox_all_Click(object sender, RoutedEventArgs e)
        {
            List<string> columnVisibles = new List<string>();

            // A checked box shows every row and eligible grid column; any other state, including
            // indeterminate, hides them all.
            if ((sender as CheckBox).IsChecked == true)
            {
                foreach (ColumnInfoViewModel item in ColumnData)
                {
                    item.Visible = true;
                    columnVisibles.Add(string.Format("{0}:{1}", item.Name, item.Visible));
                }

                int intIndex = 0;

                if (m_objGrid != null)
                {
                    foreach (DataGridColumn item in m_objGrid.Columns)
                    {
                        if (item is DataGridTextColumn || (item is DataGridTemplateColumn && item.Header != null))
                        {
                            if (!IsForbidName(item.Header.ToString()))
                            {
                                intIndex = m_objGrid.Columns.IndexOf(item);
                                m_objGrid.Columns[intIndex].Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (ColumnInfoViewModel item in ColumnData)
                {
                    item.Visible = false;
                    columnVisibles.Add(string.Format("{0}:{1}", item.Name, item.Visible));
                }

                int intIndex = 0;

                if (m_objGrid != null)
                {
                    foreach (DataGridColumn item in m_objGrid.Columns)
                    {
                        if (item is DataGridTextColumn || (item is DataGridTemplateColumn && item.Header != null))
                        {
                            if (!IsForbidName(item.Header.ToString()))
                            {
                                intIndex = m_objGrid.Columns.IndexOf(item);
                                m_objGrid.Columns[intIndex].Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }


            string strkey;

            if (m_bIsSim)
            {
                strkey = "SimPositionColumnVisible";
            }
            else
            {
                strkey = "PositionColumnVisible";
            }

            // Only USER_SETTING_PATH is written here. UserSetting.ini is updated when the close
            // button calls SaveUserColumnSetting.
            TCoreAPI.Util.WriteString("PositionAnalyzer", strkey, string.Join(";", columnVisibles), GlobalDefine.USER_SETTING_PATH, "utf-8");
        }

        private void UpdateAllCheckedStatus()
        {
            // allHidden stays true only when every row is visible, and allShown only when every
            // row is hidden. So all visible checks the header box, all hidden clears it, a mix
            // makes it indeterminate, and an empty list checks it.
            bool allHidden = true;
            bool allShown = true;

            foreach (ColumnInfoViewModel item in ColumnData)
            {
                if (!item.Visible)
                    allHidden = false;
                if (item.Visible)
                    allShown = false;
            }

            if (allHidden)
            {
                checkBox_all.IsChecked = true;
            }
            else if (allShown)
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
