/*
 * Runs the column settings dialog for a StrategyPositionView, listing the parent grid's columns
 * with a tick for each and saving the choices to the user settings file. Each time the window
 * becomes visible, Reset rebuilds two slot lists from the parent's DataGrid_Position: header names
 * and visibility, indexed by each column's DisplayIndex. On the first showing only, ReloadColumn
 * turns those lists into the bound m_obsColData rows. Ticking a box or pressing reset sends a
 * message whose topic carries the parent's hash code. Closing by the title bar button writes the
 * rows as "Name:Check" pairs.
 */
using I4Framework;
using StrategyPositionModule.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace StrategyPositionModule.Views
{
    public partial class ColumnSettingView : Window
    {
        /// <summary>
        /// 父窗体
        /// </summary>
        public StrategyPositionView parent;
        /// <summary>
        /// 初始化时的列顺序
        /// </summary>
        List<string> m_listColumnOrder = new List<string>();  
        /// <summary>
        /// 初始化时的列显示隐藏
        /// </summary>
        List<bool> m_listColumnVisibility = new List<bool>();
        /// <summary>
        /// 界面设置的本地文件
        /// </summary>
        string m_strFile = $@"{Prop.AppRootPath}UserSetting.ini";
        /// <summary>
        /// 模型
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<ColumnSettingViewModel> m_obsColData = new System.Collections.ObjectModel.ObservableCollection<ColumnSettingViewModel> { };
        /// <summary>
        /// 记录是否第一次加载
        /// </summary>
        bool m_bIsFirstLoaded = true;
        /// <summary>
        /// Binding ItemsSource to m_obsColData here is what lets the Clear, Add and Insert calls
        /// elsewhere update the grid directly. The dark style is applied only when the app property
        /// AppExtendedResources equals "Dark".
        /// </summary>
        public ColumnSettingView(StrategyPositionView view)
        {
            this.InitializeComponent();
            parent = view;
            this.Icon = Application.Current.MainWindow.Icon;
            this.IsVisibleChanged += ColumnSetting_IsVisibleChanged;
            this.DataGrid_ColumnSetting.ItemsSource = m_obsColData;

            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }
        }

        /// <summary>
        /// Looks up the custom close button and title bar by template part name. A part the style
        /// lacks is skipped, which leaves the window without that close or drag handling.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button button_Close = this.GetTemplateChild("PART_Close") as Button;
                if (button_Close != null)
                {
                    button_Close.Click += Button_Close_Click;
                }
                Border border_TitleBar = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (border_TitleBar != null)
                {
                    border_TitleBar.MouseLeftButtonDown += Border_Move_MouseLeftButtonDown;
                }
            }
            catch (Exception ex)
            {
                this.WriteLog($"OnApplyTemplate:{ex}", true);
            }
        }
        /// <summary>
        /// 点击叉叉按钮关闭窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //先存储一份数据到本地

                this.SaveUserColumnSetting();
                this.Close();
            }
            catch (Exception ex)
            {
                this.WriteLog($"Button_Close_Click:{ex}", true);
            }
        }
        /// <summary>
        /// 点击标题栏可移动窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_Move_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException if the left button is no longer
                // pressed; the catch logs that instead of letting it escape.
                this.DragMove();
            }
            catch (Exception ex)
            {
                this.WriteLog($"Border_Move_MouseLeftButtonDown:{ex}", true);
            }
        }

        /// <summary>
        /// 初始化列顺序和列显示隐藏
        /// </summary>
        void Initial()
        {
            try
            {
                this.m_listColumnOrder.Clear();
                this.m_listColumnVisibility.Clear();
                // There is one slot per parent column so that Reset can write by DisplayIndex,
                // which runs from 0 to Count minus 1. Slots for columns Reset skips stay "" and
                // true.
                for (int i = 0; i < parent.DataGrid_Position.Columns.Count; i++)
                {
                    this.m_listColumnOrder.Add("");
                    this.m_listColumnVisibility.Add(true);
                }
            }
            catch (Exception ex)
            {
                this.WriteLog($"Initial:{ex}", true);
            }   
        }
        /// <summary>
        /// 父界面列重置
        /// </summary>
        void Reset()
        {
            try
            {
                this.Initial();
                if (parent != null)
                {
                    foreach (DataGridColumn col in parent.DataGrid_Position.Columns)
                    {
                        int index = col.DisplayIndex;
                        // Only text and template columns that have a header and are not listed in
                        // the parent's m_listColumnSettingUnShow are recorded. For example,
                        // columns A (index 0, visible), a checkbox column (index 1) and C (index
                        // 2, hidden) give ["A", "", "C"] and [true, true, false].
                        if ((col is DataGridTemplateColumn || col is DataGridTextColumn) && col.Header != null && !parent.m_listColumnSettingUnShow.Contains(col.Header.ToString()))
                        {
                            this.m_listColumnOrder[index] = col.Header.ToString();
                            this.m_listColumnVisibility[index] = col.Visibility == Visibility.Visible;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.WriteLog($"Reset:{ex}", true);
            }
        }
        /// <summary>
        /// 刷新列显示滑块
        /// </summary>
        private void ReloadColumn()
        {
            try
            {
                string[] strTemp = null;
                string strColumnSetting = $"";
                // Rows are rebuilt from the slot lists when no saved text is present or its entry
                // count differs from the slot count. Because of the || order, strTemp is only
                // counted once saved text exists.
                if (string.IsNullOrEmpty(strColumnSetting) || strTemp.Count() < m_listColumnOrder.Count || strTemp.Count() > m_listColumnOrder.Count)
                {
                    //如果不存在本地信息或者两个count值不同直接刷新到列设置界面
                    m_obsColData.Clear();
                    for (int i = 0; i < m_listColumnOrder.Count; i++)
                    {
                        string strName = m_listColumnOrder[i];
                        bool bIsCheck = false;
                        // Guards against a visibility list shorter than the order list; a missing
                        // entry shows as unticked.
                        if (m_listColumnVisibility.Count - 1 >= i)
                        {
                            bIsCheck = m_listColumnVisibility[i];
                        }
                        // Empty slots from skipped columns and the "合约" column are left out, so
                        // that column gets no row in this dialog.
                        if (!string.IsNullOrEmpty(strName)&&!strName.Equals("合约"))
                        {
                            m_obsColData.Add(new ColumnSettingViewModel(strName, bIsCheck));
                        }
                    }
                }
                else
                {
                    m_obsColData.Clear();
                    foreach (string strRes in strTemp)
                    {
                        // Each saved entry is read as "Header:Value", the form
                        // SaveUserColumnSetting writes, and only the exact text "True" counts as
                        // visible.
                        string strHeader = strRes.Split(':')[0];
                        bool bIsVisablity = strRes.Split(':')[1] == "True" ? true : false;
                        if (!strHeader.Equals("合约"))
                        {
                            m_obsColData.Add(new ColumnSettingViewModel(strHeader, bIsVisablity));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.WriteLog($"ReloadColumn:{ex}", true);
            }
        }
        /// <summary>
        /// 关闭列设置记录设置到本地文件
        /// </summary>
        public void SetColumnSetting()
        {
            try
            {
                //Binding the current setting
                this.Reset();
                m_obsColData.Clear();
                int index = 0;
                for (int i = 0; i < m_listColumnOrder.Count; i++)
                {
                    string strName = m_listColumnOrder[i];
                    bool bIsCheck = false;
                    if (m_listColumnVisibility.Count - 1 >= i)
                    {
                        bIsCheck = m_listColumnVisibility[i];
                    }
                    if (!string.IsNullOrEmpty(strName))
                    {
                        // Visible columns are inserted at a growing front position and hidden ones
                        // are appended, which keeps visible columns first and in display order.
                        // For example, A visible, B hidden and C visible give A, then A B, then A
                        // C B.
                        if (!bIsCheck)
                        {
                            m_obsColData.Add(new ColumnSettingViewModel(strName, bIsCheck));
                        }
                        else
                        {
                            m_obsColData.Insert(index, new ColumnSettingViewModel(strName, bIsCheck));
                            index++;
                        }
                    }
                }
                this.SaveUserColumnSetting();
            }
            catch (Exception ex)
            {
                this.WriteLog($"SetColumnSetting:{ex}", true);
            }
        }
       /// <summary>
       /// 保存配置到本地
       /// </summary>
        private void SaveUserColumnSetting()
        {
            try
            {
                List<string> res = new List<string>();
                foreach (ColumnSettingViewModel data in m_obsColData)
                {
                    res.Add($"{data.Name}:{data.Check}");
                }
                // Nothing is written unless the settings file already exists. The value is the
                // rows joined by commas, such as "Price:True,Qty:False", under section
                // StrategyPositionModule.
                if (System.IO.File.Exists(m_strFile))
                {
                    TCoreAPI.Util.WriteString("StrategyPositionModule", "StrategyPositionModule_UserColumnSetting", string.Join(",", res), m_strFile);
                }
            }
            catch (Exception ex)
            {
                this.WriteLog($"SaveUserColumnSetting:{ex}", true);
            }
        }
        /// <summary>
        /// 界面显示的时候记录重置列和刷新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColumnSetting_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (this.Visibility == Visibility.Visible)
                {
                    //为了记录下每次打开前的正确顺序
                    this.Reset();
                    //第一次加载的时候从本地文件中刷新，接下来每次打开都是程序中的顺序和显示隐藏
                    if (m_bIsFirstLoaded)
                    {
                        // The flag is cleared before ReloadColumn, so a failed first reload is not
                        // retried. Later showings only run Reset, which updates the slot lists but
                        // leaves the rows as they are.
                        m_bIsFirstLoaded = false;
                        this.ReloadColumn();
                    }
                }
            }
            catch (Exception ex)
            {
                this.WriteLog($"ColumnSetting_IsVisibleChanged:{ex}", true);
            }
        }
        /// <summary>
        /// 点击选项列显示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox currentCheckBox = sender as CheckBox;
                bool bIsExist = false;
                // If this click left no row ticked, the clicked box is ticked again, so the user
                // cannot clear the last tick. The whole row collection is then sent to the parent.
                foreach (ColumnSettingViewModel data in this.m_obsColData)
                {
                    if (data.Check)
                    {
                        bIsExist = true;
                        break;
                    }
                }
                if (!bIsExist)
                {
                    currentCheckBox.IsChecked = true;
                }
                // The topic ends with the parent's hash code, tying the message to the
                // StrategyPositionView that opened this dialog.
                Func.SendMessage(this, Define.MessageType.Invoke, this.m_obsColData, $"StrategyPositionModule_ChangeColumnShowHide{parent.GetHashCode()}");
            }
            catch (Exception ex)
            {
                this.WriteLog($"CheckBox_Click:{ex}", true);
            }
        }
        /// <summary>
        /// 点击恢复默认
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Reset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (ColumnSettingViewModel data in m_obsColData)
                {
                    data.Check = true;
                }
                // Marks the parent for a default reset before the message is sent, then closes
                // without saving the rows.
                parent.m_bIsFirstToDefault = true;
                Func.SendMessage(this, Define.MessageType.Invoke, null, $"StrategyPositionModule_ResetToDefault{parent.GetHashCode()}");
                this.Close();
            }
            catch (Exception ex)
            {
                this.WriteLog($"Button_Reset_Click:{ex}", true);
            }
        }
        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="strMsg"></param>
        /// <param name="bIsException"></param>
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            StrategyPositionModule.WriteLog($"[{nameof(ColumnSettingView)}]{strMsg}", bIsException);
        }
    }
}
