/*
 * Provides a dialog for choosing which columns of the owning SpreadQuoteView's main grid are
 * shown. Reset reads header names and visibility from that grid into two lists indexed by
 * DisplayIndex. The bound collection is then filled either from those lists or from a saved
 * comma-separated "Name:True/False" string in UserSetting.ini. Checkbox changes and the reset
 * button go to the main view through Func.SendMessage, under message keys that end with the view's
 * hash code. The settings are saved when the dialog closes and after SetColumnSetting, but only if
 * the ini file already exists.
 */
using SpreadQuote.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;
using I4Framework;
using static I4Framework.Define;

namespace SpreadQuote.Views
{
    /// <summary>
    /// ColumnSettingView.xaml 的互動邏輯
    /// </summary>
    public partial class ColumnSettingView : Window
    {
        /// <summary>
        /// Owning view. It is read for its grid columns and hash code, and the click handlers need
        /// it to be non-null.
        /// </summary>
        public SpreadQuoteView MainWindow;

        /// <summary>
        /// Header names by display index. An empty string marks a slot that no listed column
        /// filled.
        /// </summary>
        List<string> m_listColumnOrder = new List<string>();

        /// <summary>
        /// Visibility by display index. Each slot starts as true in Initial.
        /// </summary>
        List<bool> m_listColumnVisibility = new List<bool>();

        /// <summary>
        /// Read and write both check that this file exists first.
        /// </summary>
        string m_strFile = Prop.AppRootPath + "UserSetting.ini";

        /// <summary>
        /// Rows shown in the dialog. This same instance is what CheckBox_Click sends to the main
        /// view.
        /// </summary>
        ObservableCollection<ColumnSettingDataViewModel> m_obsColData = new ObservableCollection<ColumnSettingDataViewModel>();

        /// <summary>
        /// Saved settings are loaded into the collection only on the first show.
        /// </summary>
        bool m_bIsFirstLoad = true;

        /// <summary>
        /// 建構式
        /// </summary>
        public ColumnSettingView(SpreadQuoteView view)
        {
            try
            {
                InitializeComponent();
                MainWindow = view;
                Icon = Application.Current.MainWindow.Icon;
                IsVisibleChanged += ColumnSetting_IsVisibleChanged;
                // Bound once. Later code clears and refills this collection rather than replacing
                // it, so the binding keeps working.
                DataGrid_ColumnSetting.ItemsSource = m_obsColData;

                if ((Func.GetAppCommonProperty("AppExtendedResources", "").ToString()) == "Dark")
                {
                    this.Style = Func.GetResource("BlackWindow", null) as System.Windows.Style;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Initial()
        {
            try
            {
                m_listColumnOrder.Clear();
                m_listColumnVisibility.Clear();
                // Both lists get one slot per grid column. WPF keeps DisplayIndex between 0 and
                // Count-1, so Reset can index them directly.
                for (int i = 0; i < MainWindow.DataGrid_MainDataGrid.Columns.Count; i++)
                {
                    m_listColumnOrder.Add("");
                    m_listColumnVisibility.Add(true);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 重置
        /// </summary>
        private void Reset()
        {
            try
            {
                Initial();
                if (MainWindow != null)
                {
                    foreach (DataGridColumn dgc in MainWindow.DataGrid_MainDataGrid.Columns)
                    {
                        // Only template and text columns are recorded. Other column types leave an
                        // empty slot, and later loops skip it.
                        if (dgc is DataGridTemplateColumn || dgc is DataGridTextColumn)
                        {
                            var idx = dgc.DisplayIndex;

                            // The column headed 合约 is never listed, so it cannot be hidden here.
                            // Example: columns 合约, Bid, Ask at indexes 0, 1, 2 give order "",
                            // "Bid", "Ask".
                            if (dgc.Header.ToString() != "合约")
                            {
                                m_listColumnOrder[idx] = dgc.Header.ToString();
                                // Hidden and Collapsed both count as not visible.
                                m_listColumnVisibility[idx] = (dgc.Visibility != Visibility.Visible) ? false : true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 顯示使用者設定欄位
        /// </summary>
        private void ReloadColumn()
        {
            string strUserColumnSetting = "";
            if (File.Exists(m_strFile))
            {
                strUserColumnSetting = Util.ReadString("SpreadQuote", "SpreadQuote_UserColumnSetting", "", m_strFile);
            }

            string[] strArrayUserSetting = null;
            if (!string.IsNullOrEmpty(strUserColumnSetting))
            {
                strArrayUserSetting = strUserColumnSetting.Split(new char[] { ',' });
            }

            // Falls back to the grid state when nothing is saved or too few entries are saved.
            // Example: with 5 grid columns, the saved string needs at least 4 entries to be used.
            if (string.IsNullOrEmpty(strUserColumnSetting) || strArrayUserSetting.Count() < m_listColumnOrder.Count - 1)
            {
                m_obsColData.Clear();

                for (int i = 0; i < m_listColumnOrder.Count; i++)
                {
                    string strName = m_listColumnOrder[i];
                    bool bCheck = false;

                    if (m_listColumnVisibility.Count - 1 >= i)
                    {
                        bCheck = m_listColumnVisibility[i];
                    }

                    if (!string.IsNullOrEmpty(strName))
                    {
                        m_obsColData.Add(new ColumnSettingDataViewModel(strName, bCheck));
                    }
                }
            }
            else
            {
                m_obsColData.Clear();

                foreach (string str in strArrayUserSetting)
                {
                    // Entries look like "Bid:True". Any value other than exactly "True" counts as
                    // unchecked, and the saved order becomes the row order.
                    string strName = str.Split(':')[0];
                    bool bCheck = str.Split(':')[1] == "True" ? true : false;

                    m_obsColData.Add(new ColumnSettingDataViewModel(strName, bCheck));
                }
            }
        }

        /// <summary>
        /// 設定欄位
        /// </summary>
        public void SetColumnSetting()
        {
            try
            {
                // Rebuilds from the grid's current state and ignores the saved string, which the
                // save below then overwrites.
                Reset();

                m_obsColData.Clear();
                int visibleCount = 0;
                for (int i = 0; i < m_listColumnOrder.Count; i++)
                {
                    string strName = m_listColumnOrder[i];
                    bool bCheck = false;
                    if (m_listColumnVisibility.Count - 1 >= i)
                    {
                        bCheck = m_listColumnVisibility[i];
                    }

                    if (!string.IsNullOrEmpty(strName))
                    {
                        if (!bCheck)
                        {
                            m_obsColData.Add(new ColumnSettingDataViewModel(strName, bCheck));
                        }
                        else
                        {
                            // Visible columns are inserted at the running count, so they stay
                            // first in display order and hidden ones follow. Example: A visible, B
                            // hidden, C visible gives A, C, B.
                            m_obsColData.Insert(visibleCount, new ColumnSettingDataViewModel(strName, bCheck));
                            visibleCount++;
                        }
                    }
                }
                SaveUserColumnSetting();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 保存使用者欄位設定
        /// </summary>
        private void SaveUserColumnSetting()
        {
            try
            {
                List<string> lSaveSetting = new List<string>();
                foreach (ColumnSettingDataViewModel obj in m_obsColData)
                {
                    // A bool formats as "True" or "False", which matches the parse in
                    // ReloadColumn.
                    string strSetting = String.Format("{0}:{1}", obj.Name, obj.Check);
                    lSaveSetting.Add(strSetting);
                }
                // Never creates the file. If it is missing, the settings are not persisted.
                if (File.Exists(m_strFile))
                {
                    Util.WriteString("SpreadQuote", "SpreadQuote_UserColumnSetting", string.Join(",", lSaveSetting), m_strFile);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Applies the template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                // Handlers are attached only if the window template supplies these named parts.
                if (this.GetTemplateChild("PART_Close") is System.Windows.Controls.Button btn)
                {
                    btn.Click += new RoutedEventHandler(Button_Close_Click);
                }
                if (this.GetTemplateChild("PART_TITLEBAR") is System.Windows.Controls.Border bdr)
                {
                    bdr.MouseLeftButtonDown += new MouseButtonEventHandler(Border_Move_MouseLeftButtonDown);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            // Closing through the template button saves the current rows first.
            SaveUserColumnSetting();
            Close();
        }

        private void Border_Move_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which is true inside this handler.
            this.DragMove();
        }

        private void ColumnSetting_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Every show rereads the grid into the lists, but only the first show repopulates
                // the rows.
                if ((this.Visibility == Visibility.Visible))
                {
                    Reset();
                    if (m_bIsFirstLoad)
                    {
                        m_bIsFirstLoad = false;
                        ReloadColumn();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox chk = sender as CheckBox;

                // 確認是否有顯示的欄位，如果沒有則強制一個勾選
                bool bNowCheck = false;
                // If no row is checked, the clicked box is checked again so that at least one
                // column stays visible.
                foreach (ColumnSettingDataViewModel obj in m_obsColData)
                {
                    if (obj.Check == true)
                    {
                        bNowCheck = true;
                        break;
                    }
                }
                if (bNowCheck == false)
                {
                    chk.IsChecked = true;
                }

                // Sends the whole collection. The key carries the main view's hash code, which
                // ties the message to that view instance.
                Func.SendMessage(this, MessageType.COMMON_MESSAGE, m_obsColData, "SpreadQuote_ChangeColumnShowHide" + MainWindow.GetHashCode().ToString());
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void Button_Reset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (ColumnSettingDataViewModel obj in m_obsColData)
                {
                    // Marks every row checked, flags the main view, asks it to reset, and closes
                    // without saving here.
                    obj.Check = true;
                }
                MainWindow.m_bIsFirstResetToDefault = true;
                Func.SendMessage(this, MessageType.COMMON_MESSAGE, null, "SpreadQuote_ResetToDefault" + MainWindow.GetHashCode().ToString());
                Close();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 記錄日誌
        /// </summary>
        /// <param name="strMsg"></param>
        /// <param name="bIsException"></param>
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            // Adds the dialog tag after the module prefix, giving for example
            // "[SpreadQuote][123][ColumnSettingView]msg".
            SpreadQuoteModule.WriteLog("[ColumnSettingView]" + strMsg, bIsException);
        }
    }
}
