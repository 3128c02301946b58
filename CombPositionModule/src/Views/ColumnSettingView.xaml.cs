/*
 * Runs a reusable window that lets the user choose which columns of the parent CombPositionView's
 * DataGrid_Position are shown. Each time the window becomes visible it centres itself on the
 * parent window and rebuilds two parallel lists from the grid's columns: header text and
 * visibility, indexed by display position. On the first showing these lists feed m_obsColData, the
 * collection bound to the window's own grid. Checkbox clicks and the reset button talk back to the
 * parent through I4Framework broadcast messages named with the parent's hash code. Row names and
 * check states are written to UserSetting.ini on the close button or after SetColumnSetting.
 * Closing only hides the window, so its lists and first-load flag survive between showings.
 */
using CombPositionModule.ViewModels;
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;

namespace CombPositionModule.Views
{
    /// <summary>
    /// ColumnSettingView.xaml 的互動邏輯
    /// </summary>
    public partial class ColumnSettingView : Window
    {
        #region Class Variable
        /// <summary>
        /// parent
        /// </summary>
        public CombPositionView parent;
        #endregion

        #region Class Private Variable
        /// <summary>
        /// Column 順序
        /// </summary>
        private List<string> m_listColumnOrder = new List<string>();

        /// <summary>
        /// Column 顯示 Hide
        /// </summary>
        private List<bool> m_listColumnVisibility = new List<bool>();

        /// <summary>
        /// 檔案位置
        /// </summary>
        private string m_strFile = I4Framework.Prop.AppRootPath + "UserSetting.ini";

        /// <summary>
        /// Column 設定
        /// </summary>
        private ObservableCollection<ColumnSettingViewModel> m_obsColData = new ObservableCollection<ColumnSettingViewModel>();

        /// <summary>
        /// 第一次載入
        /// </summary>
        private bool m_bIsFirstLoaded = true;
        #endregion

        #region ColumnSettingView
        /// <summary>
        /// ColumnSettingView 建構子
        /// </summary>
        /// <param name="view"></param>
        public ColumnSettingView(CombPositionView view)
        {
            try
            {
                InitializeComponent();

                this.parent = view;

                // Window Icon 設定
                this.Icon = Application.Current.MainWindow.Icon;

                // EventHandler註冊
                this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(ColumnSetting_IsVisibleChanged);
                // Closing is intercepted by ColumnSetting_Closing, which hides instead of closing,
                // so the Close calls elsewhere in this class also only hide this instance.
                this.Closing += new CancelEventHandler(ColumnSetting_Closing);

                // 設定欄位設定的Datagrid ItemSource用來編輯
                this.DataGrid_ColumnSetting.ItemsSource = m_obsColData;

                // Window設定
                if (I4Framework.Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
                {
                    // Under the "Dark" app resource setting the window takes the BlackWindow
                    // style; any other value, including the empty default, keeps the XAML style.
                    this.Style = I4Framework.Func.GetResource("BlackWindow", null) as Style;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        #endregion

        #region Window相關
        /// <summary>
        /// 模板關聯EventHandler
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                // 自定義按鈕，關閉視窗
                if ((this.GetTemplateChild("PART_Close") as Button) is Button btnClose)
                {
                    // Template parts are looked up by name and wired only if present, so a style
                    // without PART_Close or PART_TITLEBAR simply leaves out those actions.
                    btnClose.Click += this.Button_Close_Click;
                }

                // 標題控制項尋找
                if ((this.GetTemplateChild("PART_TITLEBAR") as Border) is Border borderTitle)
                {
                    // 自定義標題列，讓視窗可以拖曳
                    borderTitle.MouseLeftButtonDown += Border_Move_MouseLeftButtonDown;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 關閉按鈕事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 存檔
                this.SaveUserColumnSetting();
                // Saving comes first because Close goes through ColumnSetting_Closing, which only
                // hides the window; this button persists the current rows each time it closes it.
                this.Close();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 視窗拖曳事件
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">MouseButtonEventArgs</param>
        private void Border_Move_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // 開始拖曳
                this.DragMove();
            }
            catch (Exception ex)
            {
                // DragMove throws when the left button is no longer pressed, so that case ends up
                // in the log instead of escaping the handler.
                WriteLog($"{ex}", true);
            }
        }
        #endregion

        #region Utility
        /// <summary>
        /// 初始化
        /// </summary>
        private void Initial()
        {
            try
            {
                // 清除物件內容
                m_listColumnOrder.Clear();
                m_listColumnVisibility.Clear();

                // 設置欄位的數量和可視性
                for (int k = 0; k < parent.DataGrid_Position.Columns.Count; k++)
                {
                    // Both lists get one slot per grid column, header "" and visible true, so
                    // Reset can write by DisplayIndex; slots it does not fill stay empty and are
                    // skipped later.
                    m_listColumnOrder.Add("");
                    m_listColumnVisibility.Add(true);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 初始化欄位順序與 Visibility
        /// </summary>
        private void Reset()
        {
            try
            {
                Initial();

                if (parent != null)
                {
                    foreach (DataGridColumn dataColumn in parent.DataGrid_Position.Columns)
                    {
                        // Only template and text columns with a header are recorded, at the slot
                        // given by their DisplayIndex, so the lists follow on-screen order rather
                        // than declaration order; for example a "Price" column dragged to display
                        // position 0 lands in slot 0.
                        if (dataColumn is DataGridTemplateColumn || dataColumn is DataGridTextColumn)
                        {
                            int index = dataColumn.DisplayIndex;

                            if (dataColumn.Header != null)
                            {
                                m_listColumnOrder[index] = dataColumn.Header.ToString();
                                m_listColumnVisibility[index] = dataColumn.Visibility == Visibility.Visible;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"Reset:{ex}", true);
            }
        }

        /// <summary>
        /// 重新加载Column
        /// </summary>
        private void ReloadColumn()
        {
            try
            {
                string strColumnSetting = "";

                string[] mColumnSetting = null;

                // The two Count tests together reject any length that differs from the current
                // column count; in that branch the rows are rebuilt from the lists Reset filled.
                if (string.IsNullOrEmpty(strColumnSetting) || mColumnSetting.Count() < m_listColumnOrder.Count || mColumnSetting.Count() > m_listColumnOrder.Count)
                {
                    m_obsColData.Clear();

                    for (int i = 0; i < m_listColumnOrder.Count; i++)
                    {
                        string value = m_listColumnOrder[i];
                        // A slot beyond the visibility list defaults to hidden; empty slots and
                        // the "合约" column produce no row, so that column cannot be toggled here.
                        bool visibility = false;

                        if ((m_listColumnVisibility.Count - 1) >= i)
                        {
                            visibility = m_listColumnVisibility[i];
                        }

                        if (!string.IsNullOrEmpty(value))
                        {
                            if (!value.Equals("合约"))
                            {
                                m_obsColData.Add(new ColumnSettingViewModel(value, visibility));
                            }
                        }
                    }
                }
                else
                {
                    m_obsColData.Clear();

                    foreach (string s in mColumnSetting)
                    {
                        // Each entry is expected in the "Name:True" form written by
                        // SaveUserColumnSetting; for "Qty:False" the name is "Qty" and the flag
                        // false, since only the exact text "True" counts as checked.
                        string value = s.Split(':')[0];
                        bool visibility = s.Split(':')[1] == "True" ? true : false;

                        if (!value.Equals("合约"))
                        {
                            m_obsColData.Add(new ColumnSettingViewModel(value, visibility));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        #endregion

        #region UI Event Handler
        /// <summary>
        /// 設置欄位訊息
        /// </summary>
        public void SetColumnSetting()
        {
            try
            {
                // 初始化
                Reset();

                // 清空欄位設定敘述內容
                m_obsColData.Clear();

                // 插入數量
                int currentConut = 0;

                // 設置欄位的敘述內容
                for (int i = 0; i < m_listColumnOrder.Count; i++)
                {
                    string value = m_listColumnOrder[i];
                    bool visibility = false;

                    if ((m_listColumnVisibility.Count - 1) >= i)
                    {
                        visibility = m_listColumnVisibility[i];
                    }

                    if (!string.IsNullOrEmpty(value))
                    {
                        // Hidden columns are appended while visible ones are inserted at
                        // currentConut, so visible rows come first in display order; for visible
                        // A, hidden B, visible C the rows end up A, C, B.
                        if (visibility == false)
                        {
                            m_obsColData.Add(new ColumnSettingViewModel(value, visibility));
                        }
                        else
                        {
                            m_obsColData.Insert(currentConut, new ColumnSettingViewModel(value, visibility));
                            currentConut++;
                        }
                    }
                }

                // The rebuilt order is written out at once, so the saved setting matches the
                // grid's current layout.
                SaveUserColumnSetting();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 設置欄位訊息存檔
        /// </summary>
        private void SaveUserColumnSetting()
        {
            try
            {
                List<string> listColumnSetting = new List<string>();

                // 寫檔前先收集欄位設定
                foreach (ColumnSettingViewModel item in m_obsColData)
                {
                    // Rows are written in their current order as Name:Check joined by commas, for
                    // example "Qty:True,Price:False", the form ReloadColumn splits on ':'.
                    listColumnSetting.Add($"{item.Name}:{item.Check}");
                }

                // Nothing is written unless UserSetting.ini already exists under the application
                // root; the joined string is passed to Util.WriteString with the
                // "CombPositionModule" and "CombPositionModule_UserColumnSetting" names and UTF-8
                // encoding.
                if (File.Exists(m_strFile))
                {
                    Util.WriteString("CombPositionModule", "CombPositionModule_UserColumnSetting", string.Join(",", listColumnSetting), m_strFile, "utf-8");
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// IsVisibleChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColumnSetting_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // 如果 ColumnSetting 颠示
                if (this.Visibility == Visibility.Visible)
                {
                    // 取得本視窗
                    Window window = Window.GetWindow(parent);

                    // 如果是最大化，開啟 ColumnSetting 到螢幕中心
                    if (window.WindowState == WindowState.Maximized)
                    {
                        // For a maximised parent the placement is left to
                        // Util.ShowWindowInCurrentScreen; otherwise the two lines below centre
                        // this window on the parent window.
                        Util.ShowWindowInCurrentScreen(this);
                    }
                    // 如果不是最大化，開啟 ColumnSetting 到視窗中心
                    else
                    {
                        // Centring example: a parent with Left 100 and Width 800 and this window
                        // 300 wide gives Left = 100 + 400 - 150 = 350; Top is worked out the same
                        // way from the heights.
                        this.Left = window.Left + ((window.Width / 2) - (this.Width / 2));
                        this.Top = window.Top + ((window.Height / 2) - (this.Height / 2));
                    }

                    // IsVisibleChanged also fires on hiding, which the Visibility check above
                    // skips; Reset runs on every showing so the lists track the grid, but
                    // ReloadColumn rebuilds m_obsColData only the first time.
                    Reset();

                    if (m_bIsFirstLoaded)
                    {
                        m_bIsFirstLoaded = false;

                        ReloadColumn();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Closing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColumnSetting_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                this.Hide();
                // Cancelling keeps this instance alive for reuse, so the parent can show it again
                // with its state intact.
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// CheckBox_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 預設 CheckBox 沒有選取
                bool bIsChecked = false;

                // CheckBox
                CheckBox CheckBoxIsSelect = sender as CheckBox;

                // 判斷是否至少有一個 CheckBox 被選取
                foreach (ColumnSettingViewModel item in m_obsColData)
                {
                    // If no row's Check is true, the clicked box is set back to checked, so the
                    // user cannot hide every column.
                    if (item.Check == true)
                    {
                        // 如果有一項 CheckBox 被選取 bIsChecked 就是 true
                        bIsChecked = true;
                        break;
                    }
                }

                // 如果所有的 CheckBox 皆沒有被選取
                if (bIsChecked == false)
                {
                    // 最後一個被取消選取的 CheckBox 設為 true
                    CheckBoxIsSelect.IsChecked = true;
                }

                // The whole row collection is broadcast under a name ending in the parent's hash
                // code, which ties the message to this window's own parent view.
                I4Framework.Func.SendMessage(this, MessageType.Broadcast, m_obsColData, $"CombPositionModule_ChangeColumnShowHide{parent.GetHashCode()}");
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Button_Reset_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Reset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 將 Check 設定回預設
                foreach (ColumnSettingViewModel item in m_obsColData)
                {
                    // Every row is checked again, and parent.m_bIsFirstToDefault is set before the
                    // reset broadcast, which carries no payload; the window is then hidden through
                    // Close without saving.
                    item.Check = true;
                }

                // 將表格欄位設定第一次初始化設為 true
                parent.m_bIsFirstToDefault = true;

                I4Framework.Func.SendMessage(this, MessageType.Broadcast, null, $"CombPositionModule_ResetToDefault{parent.GetHashCode()}");

                this.Close();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        #endregion

        #region WriteLog
        /// <summary>
        /// WriteLog
        /// </summary>
        /// <param name="strMsg"></param>
        /// <param name="bIsException"></param>
        /// <param name="strCaller"></param>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            // CallerMemberName fills strCaller with the calling method's name, so a call from
            // Reset logs "[ColumnSettingView][Reset]Reset:..." before the module adds its own
            // prefix.
            CombPositionModule.WriteLog($"[ColumnSettingView][{strCaller}]{strMsg}", bIsException);
        }
        #endregion
    }
}
