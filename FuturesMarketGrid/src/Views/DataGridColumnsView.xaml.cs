/*
 * A window that lists the parent grid's columns with check boxes, bound to
 * DataGridColumnsViewModel.colDatas, so the user can show or hide columns. Each time the window
 * becomes visible, reset rebuilds the order and visibility lists from the parent's PART_DataGrid
 * by display index. On the first show only, ReloadColumns then fills colDatas from UserSetting.ini
 * or from those lists. Check box clicks are debounced by a one-second timer that broadcasts
 * colDatas as a global message named for the parent instance. The list is written back to the ini
 * file on close and by SetColumnSetting.
 */
using FuturesMarketGrid.ViewModels;
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;
using Puzzle.Interfaces.Infrastructure;

namespace FuturesMarketGrid.Views
{
    /// <summary>
    /// DataGridColumnsView.xaml 的交互逻辑
    /// </summary>
    public partial class DataGridColumnsView : Window
    {
        private static readonly ICommonLogs commonLogs = FuturesMarketGridModule.Logger;

        public FuturesMarketGridView parent;
        private DataGrid _dg;

        /// <summary>
        /// One slot per grid column, indexed by DisplayIndex and holding the header text. Slots
        /// left as "" (the "合约" column, and columns that are neither template nor text columns) are
        /// dropped when colDatas is built.
        /// </summary>
        public List<string> list_column_order = new List<string>();
        public List<string> list_column_path = new List<string>();
        /// <summary>
        /// Visibility per display index, parallel to list_column_order. Initial sets every slot to
        /// true.
        /// </summary>
        public List<bool> list_column1 = new List<bool>();
        private string m_strFile = Prop.AppRootPath + @"UserSetting.ini";//用户配置文件路径
        /// <summary>
        /// Makes ReloadColumns run on the first show only, so later shows keep colDatas as the user
        /// left it.
        /// </summary>
        bool firstLoad = true;//第一次加载标识

        #region constructor
        public DataGridColumnsView(FuturesMarketGridView p, DataGrid dg)
        {
            InitializeComponent();

            this.parent = p;
            _dg = dg;
            this.Icon = System.Windows.Application.Current.MainWindow.Icon;

            // colDatas is reached through the type name, so every instance of this window shares
            // and edits the same list.
            this.myDataGrid.ItemsSource = DataGridColumnsViewModel.colDatas;
            this.IsVisibleChanged += ColumnSettingWindow_IsVisibleChanged;

            // The dark theme applies the BlackWindow style resource.
            if(Func.GetAppCommonProperty("AppExtendedResources","").ToString() == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }
        }

      
        /// <summary>
        /// 初始化设置列
        /// </summary>
        private void Initial()
        {
            //行列转换区设置
            list_column_order.Clear();
            list_column1.Clear();
            // Sized to the parent's column count so that reset can assign slots by DisplayIndex.
            // For example, 5 columns give five "" entries and five true entries.
            for (int i = 0; i < parent.PART_DataGrid.Columns.Count; i++)
            {
                list_column_order.Add("");
                list_column1.Add(true);
            }      
        }

        /// <summary>
        /// 重置列顺序及可见性
        /// </summary>
        private void reset()
        {
            try
            {
                Initial();
                if (parent != null)
                {

                    foreach (DataGridColumn dgTemplateColumn in parent.PART_DataGrid.Columns)
                    {
                        if (dgTemplateColumn is DataGridTemplateColumn || dgTemplateColumn is DataGridTextColumn)
                        {
                            // A DataGrid keeps DisplayIndex below Columns.Count, so this is always
                            // a valid slot.
                            int i = dgTemplateColumn.DisplayIndex;

                            if (dgTemplateColumn.Header.ToString() != "合约")
                            {
                                list_column_order[i] = dgTemplateColumn.Header.ToString();
                                if (dgTemplateColumn.Visibility == Visibility.Visible)
                                {
                                    list_column1[i] = true;
                                }
                                else
                                {
                                    list_column1[i] = false;
                                }

                            }
                        }
                    }
                }

                //更新全选的复选框状态
                UpdateAllCheckedStatus();
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region 窗体可见性发生改变执行的方法
        /// <summary>
        /// 窗体可见性发生改变执行的方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColumnSettingWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (this.Visibility == Visibility.Visible)
                {
                    reset();
                    if (firstLoad)
                    {
                        firstLoad = false;
                        ReloadColumns();
                    }
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 重新排列列
        /// </summary>
        public void SetColumnSetting()
        {
            try
            {

                reset();

                DataGridColumnsViewModel.colDatas.Clear();

                int j = 0;
                // Visible columns are inserted at position j, so they keep their display order at
                // the top while hidden ones are appended. For A hidden, B shown and C shown, the
                // list goes from [A] to [B, A] to [B, C, A].
                for (int i = 0; i < list_column_order.Count; i++)
                {
                    string sHeaderName = list_column_order[i];
                    bool bShow = false;
                    // Guards against a visibility list that is shorter than the order list; a
                    // missing slot counts as hidden.
                    if (list_column1.Count - 1 >= i)
                    {
                        bShow = list_column1[i];
                    }
                    if (!string.IsNullOrEmpty(sHeaderName))
                    {
                        if (!bShow)
                        {
                            DataGridColumnsViewModel.colDatas.Add(new ColumnData(sHeaderName, bShow));
                        }
                        else
                        {
                            DataGridColumnsViewModel.colDatas.Insert(j, new ColumnData(sHeaderName, bShow));
                            ++j;
                        }
                    }
                }
                
             SaveUserColumnSetting();
                             
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //加载已显示列设置
        private void ReloadColumns()
        {
            //行列转换区设置
            try
            {
                //获取配置文件里的设置
                string strUserColumns = "";
                // A missing ini file leaves strUserColumns empty, which selects the default layout
                // below.
                if (System.IO.File.Exists(m_strFile))
                {
                    strUserColumns = Util.ReadString("FuturesMarketGrid", "FuturesMarketGrid_UserColumnSetting", "", m_strFile, "utf-8", 1024);
                }

                string[] arrColumns = null;
                if (!string.IsNullOrEmpty(strUserColumns))
                {
                    arrColumns = strUserColumns.Split(',');
                }

                //如果配置文件里没有设置，则按默认设置列 
                //如果配置文件中的设置比list_column_order的个数还少，也按默认设置
                if (string.IsNullOrEmpty(strUserColumns) || arrColumns.Count() < (list_column_order.Count - 1))
                {
                    DataGridColumnsViewModel.colDatas.Clear();
                   for (int i = 0; i < list_column_order.Count; i++)
                   {
                        string sHeaderName = list_column_order[i];
                        bool bShow = false;
                        if (list_column1.Count - 1 >= i)
                        {
                            bShow = list_column1[i];
                        }
                        if (!string.IsNullOrEmpty(sHeaderName))
                        {
                            DataGridColumnsViewModel.colDatas.Add(new ColumnData(sHeaderName, bShow));
                        }
                    }
                }
                else
                {
                    DataGridColumnsViewModel.colDatas.Clear();
                    // Saved entries replace the list completely, in saved order. Saved names are
                    // not checked against the grid, and headers missing from the saved string do
                    // not appear.
                    foreach (string sHeader in arrColumns)
                    {
                        string name = sHeader.Split(':')[0];
                        // Only the exact text True shows a column. An entry without a colon
                        // throws, which the catch below logs, leaving colDatas partly filled.
                        bool bShow = sHeader.Split(':')[1] == "True" ? true : false;

                        DataGridColumnsViewModel.colDatas.Add(new ColumnData(name, bShow));
                    }
                }

                //更新全选的复选框状态
                UpdateAllCheckedStatus();

            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region check box事件
        /// <summary>
        /// 复选框状态改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;
                bool bVisible = false;
                // If this click left no column visible, the clicked box is forced back to checked,
                // so the user cannot hide every column one box at a time.
                foreach (ColumnData cd in DataGridColumnsViewModel.colDatas)
                {
                    if (cd.BVisible)
                    {
                        bVisible = true;
                        break;
                    }
                }
                if (!bVisible)
                {
                    cb.IsChecked = true;
                }

                //更新全选的复选框状态
                UpdateAllCheckedStatus();

                // 设置Timer改变列的显示
                StartcCangeColumeShowHideTimer();
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 开启改变列显示隐藏的Timer
        /// </summary>
        private void StartcCangeColumeShowHideTimer()
        {
            try
            {
                if (changeColumeShowHideTimer == null)
                {
                    // A System.Threading.Timer with period 0 fires once, 1000 ms later, on a
                    // thread pool thread. Each later click pushes the due time back, so clicks 300
                    // ms apart produce a single message one second after the last click.
                    changeColumeShowHideTimer = new Timer(DoChangeColumnShowHide, null, 1000 , 0);
                }
                else
                {
                    changeColumeShowHideTimer.Change(1000, 0);                    
                }
            }
            catch (Exception exception)
            {
                FuturesMarketGridModule.Logger.Error(this, exception);
            }
        }

        /// <summary>
        /// 执行改变列显示隐藏
        /// </summary>
        /// <param name="state"></param>
        private void DoChangeColumnShowHide(object state)
        {
            // The message name carries the parent's hash code, which ties the topic to that grid
            // view instance.
            Func.SendMessage(this, Define.MessageType.GlobalMessage,
                               DataGridColumnsViewModel.colDatas,
                               "FuturesMarketGrid_ChangeColumnShowHide" + parent.GetHashCode());
        }

        private Timer changeColumeShowHideTimer;

        #endregion

        #region 按钮点击事件
        private void checkBox_all_Click(object sender, RoutedEventArgs e)
        {
            bool? IsChecked = (sender as CheckBox).IsChecked;

            // Any state other than checked, including indeterminate, hides every column; nothing
            // here keeps one column visible.
            if (IsChecked == true)
            {
                foreach (ColumnData cd in DataGridColumnsViewModel.colDatas)
                {
                    cd.BVisible = true;
                }
            }
            else
            {
                foreach (ColumnData cd in DataGridColumnsViewModel.colDatas)
                {
                    cd.BVisible = false;
                }
            }

            // 设置Timer改变列的显示
            StartcCangeColumeShowHideTimer();
        }

        /// <summary>
        /// 关闭按钮单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Saves before closing so the ini file matches colDatas.
            SaveUserColumnSetting();
            this.Close();
        }

        /// <summary>
        /// 恢复默认设置按钮单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //恢复默认列设置
                foreach (ColumnData cd in DataGridColumnsViewModel.colDatas)
                {
                    cd.BVisible = true;
                }

                parent.isFirstResetToDefault = true;

                //恢复到默认设置
                Func.SendMessage(this, Define.MessageType.GlobalMessage,
                               null,
                               "FuturesMarketGrid_ResetToDefault" + parent.GetHashCode());

                this.Close();
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// 窗体应用模板处理
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                // The close button and title bar are looked up in the applied template. If the
                // template lacks either part, that hook is simply skipped.
                Button PART_Close = this.GetTemplateChild("PART_Close") as Button;
                if (PART_Close != null)
                {
                    PART_Close.Click += btn_close_Click;  //关闭按钮事件
                }
                Border PART_Title = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (PART_Title != null)
                {
                    PART_Title.MouseLeftButtonDown += bdr_MouseLeftButtonDown; //拖动窗体
                }
                
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //拖动窗体
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be pressed, which holds inside this
            // MouseLeftButtonDown handler.
            this.DragMove();
        }

        /// <summary>
        /// 保存用户列展示的设置到用户ini文件
        /// </summary>
        private void SaveUserColumnSetting()
        {
            try
            {
                List<string> strColumns = new List<string>();
                foreach (ColumnData cd in DataGridColumnsViewModel.colDatas)
                {
                    // A bool formats as True or False, which is the form ReloadColumns parses. A
                    // name containing a comma or a colon would split wrongly when read back.
                    strColumns.Add(string.Format("{0}:{1}", cd.Name, cd.BVisible));
                }
                Util.WriteString("FuturesMarketGrid", "FuturesMarketGrid_UserColumnSetting", string.Join(",", strColumns), m_strFile, "utf-8");
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 根据展示列情况，更新全选复选框的选中状态
        /// 如果所有复选框都没有选中，则“全选”的复选框状态是：没有选中；
        /// 如果所有复选框都选中了，则“全选”的复选框状态是：选中；
        /// 如果部分复选框选中了，则“全选”的复选框状态是：不确定。
        /// </summary>
        private void UpdateAllCheckedStatus()
        {
            //是否全部选中
            bool isAllSelected = true;
            //是否全部没有选中
            bool isAllUnselected = true;
            // An empty colDatas leaves both flags true, so the all box shows as checked.
            foreach (ColumnData cd in DataGridColumnsViewModel.colDatas)
            {
                if (cd.BVisible == false)
                    isAllSelected = false;
                if (cd.BVisible == true)
                    isAllUnselected = false;
            }
            if (isAllSelected == true)
                checkBox_all.IsChecked = true;
            else if (isAllUnselected == true)
                checkBox_all.IsChecked = false;
            else
                checkBox_all.IsChecked = null;
        }
    }
}
