/*
 * Column chooser window for one grid of a ReportMonitorView, chosen by the type string: "Total"
 * selects DataGrid_TotalReport and any other value selects DataGrid_ReportByAccount. Reset reads
 * that grid's columns into two lists indexed by display position. ReloadColumn or SetColumnSetting
 * then turn those lists into the ColumnSettingViewModel rows bound to DataGrid_ColumnSetting.
 * Ticking a box sends the whole row collection on a message channel whose name ends with the
 * parent view's hash code, so only that view reacts. Closing hides the window instead of
 * destroying it, so the same instance and its check states are reused on the next show.
 */
using I4Framework;
using ReportMonitor.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;

namespace ReportMonitor.Views
{
    public partial class ColumnSettingView : Window
    {
        /// <summary>
        /// Owning report view. It supplies the grids, the hash code that scopes message names, and
        /// the window used for centering.
        /// </summary>
        public ReportMonitorView parent;
        private string m_strFile = Prop.AppRootPath + "UserSetting.ini";

        /// <summary>
        /// Headers ordered by display position. An empty string marks a slot with no usable column,
        /// and such slots are skipped when rows are built.
        /// </summary>
        private List<string> m_listColumnOrder = new List<string>();
        /// <summary>
        /// Visibility flags, aligned by index with m_listColumnOrder.
        /// </summary>
        private List<bool> m_listColumnVisibility = new List<bool>();
        /// <summary>
        /// "Total" or "Account". Any other value reads the account grid but sends no messages.
        /// </summary>
        private string strType = "";

        private ObservableCollection<ColumnSettingViewModel> m_obsColData = new ObservableCollection<ColumnSettingViewModel>();
        /// <summary>
        /// The first show builds the rows from the grid. Later shows keep the existing rows, so the
        /// user's ticks survive hiding and showing.
        /// </summary>
        private bool m_bIsFirstLoaded = true;

        public ColumnSettingView(ReportMonitorView view, string type) //需放此欄，才能找到Control
        {
            try
            {
                // Any exception in setup is only logged, so a failure leaves a partly built window
                // instead of throwing to the caller.
                InitializeComponent();
                parent = view;
                strType = type;
                this.Icon = Application.Current.MainWindow.Icon;
                this.IsVisibleChanged += ColumnSetting_IsVisibleChanged;
                this.Closing += ColumnSetting_Closing;
                this.DataGrid_ColumnSetting.ItemsSource = this.m_obsColData;

                // When the app theme setting is "Dark", the BlackWindow style replaces the default
                // window style.
                if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
                {
                    this.Style = Func.GetResource("BlackWindow") as Style;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        public override void OnApplyTemplate()
        {
            try
            {
                // Template parts are found by name. A template without PART_Close or PART_TITLEBAR
                // simply gets no close or drag handling.
                Button btnClose = this.GetTemplateChild("PART_Close") as Button;
                if (btnClose != null)
                {
                    btnClose.Click += Button_Close_Click;
                }

                Border titleBar = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (titleBar != null)
                {
                    titleBar.MouseLeftButtonDown += Border_Move_MouseLeftButtonDown;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        #region ---Button_Click---
        /// <summary>
        /// ---關閉---
        /// </summary>
        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ColumnSetting_Closing cancels the close, so this only hides the window.
                this.Close();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region ---移動至上一層---
        private void Border_Move_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Lets the custom title bar drag the window. DragMove requires the left button to
                // be down, which this event guarantees.
                this.DragMove();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region ---Initial---
        private void Initial()
        {
            try
            {
                // Clears both lists and pre-sizes them to the column count, so Reset can assign by
                // DisplayIndex in any order. Every slot starts with an empty header and marked
                // visible.
                m_listColumnOrder.Clear();
                m_listColumnVisibility.Clear();
                DataGrid table = this.strType.Equals("Total") == true ? parent.DataGrid_TotalReport : parent.DataGrid_ReportByAccount;

                for (int i = 0; i < table.Columns.Count; i++)
                {
                    this.m_listColumnOrder.Add("");
                    this.m_listColumnVisibility.Add(true);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion
     
        #region ---Reset---
        private void Reset()
        {
            try
            {
                this.Initial();
                if (parent != null)
                {
                    DataGrid table = this.strType.Equals("Total") == true ? parent.DataGrid_TotalReport : parent.DataGrid_ReportByAccount;
                    foreach (DataGridColumn column in table.Columns)
                    {
                        // Only template and text columns are listed. Other column types and
                        // columns with a null header keep the empty placeholder. Example: headers
                        // A, B, C with DisplayIndex 2, 0, 1 give the order B, C, A.
                        if (column is DataGridTemplateColumn || column is DataGridTextColumn)
                        {
                            int index = column.DisplayIndex;
                            if (column.Header != null)
                            {
                                this.m_listColumnOrder[index] = column.Header.ToString();
                                this.m_listColumnVisibility[index] = column.Visibility == Visibility.Visible;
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
        #endregion

        #region ---Reload---
        private void ReloadColumn()
        {
            try
            {
                this.m_obsColData.Clear();
                for (int i = 0; i < this.m_listColumnOrder.Count; i++)
                {
                    string strHeader = this.m_listColumnOrder[i];
                    bool bIsVisibilty = false;
                    // Guards against a visibility list shorter than the order list; a missing flag
                    // counts as hidden.
                    if (this.m_listColumnVisibility.Count - 1 >= i)
                    {
                        bIsVisibilty = this.m_listColumnVisibility[i];
                    }
                    if (!string.IsNullOrEmpty(strHeader))
                    {
                        this.m_obsColData.Add(new ColumnSettingViewModel(strHeader, bIsVisibilty));
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region ---SetColumnSetting---
        /// <summary>
        /// 依設定改變欄位介面顯示
        /// </summary>
        public void SetColumnSetting()
        {
            try
            {
                // Rebuilds the lists from the live grid first, so the rows show the grid's current
                // state rather than earlier ticks.
                this.Reset();
                this.m_obsColData.Clear();

                int index = 0;
                for (int i = 0; i < this.m_listColumnOrder.Count; i++)
                {
                    string strHeader = this.m_listColumnOrder[i];
                    bool bIsVisibilty = false;
                    if (this.m_listColumnVisibility.Count - 1 >= i)
                    {
                        bIsVisibilty = this.m_listColumnVisibility[i];
                    }

                    if (!string.IsNullOrEmpty(strHeader))
                    {
                        // Visible columns are inserted at the front in display order and hidden
                        // ones are appended. Example: A visible, B hidden, C visible gives rows A,
                        // C, B.
                        if (bIsVisibilty == false)
                        {
                            this.m_obsColData.Add(new ColumnSettingViewModel(strHeader, bIsVisibilty));
                        }
                        else
                        {
                            this.m_obsColData.Insert(index,new ColumnSettingViewModel(strHeader, bIsVisibilty));
                            index++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region ---Show/Close---
        private void ColumnSetting_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (this.Visibility == Visibility.Visible)
                {
                    // Centers the window over the parent's window, or calls
                    // Util.ShowWindowInCurrentScreen when that window is maximized. Example:
                    // parent Left 100 and Width 1000 with this Width 400 gives Left = 100 + 500 -
                    // 200 = 400.
                    Window window = Window.GetWindow(this.parent);
                    if (window.WindowState == WindowState.Maximized)
                    {
                        Util.ShowWindowInCurrentScreen(this);
                    }
                    else
                    {
                        this.Left = window.Left + window.Width / 2 - this.Width / 2;
                        this.Top = window.Top + window.Height / 2 - this.Height / 2;
                    }

                    // Reset runs on every show to refresh the lists, but rows are rebuilt only on
                    // the first show; later shows leave m_obsColData as it was.
                    this.Reset();
                    if (this.m_bIsFirstLoaded == true)
                    {
                        this.m_bIsFirstLoaded = false;
                        this.ReloadColumn();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void ColumnSetting_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Hiding and cancelling the close keeps this instance alive, so the parent can
                // show it again with its rows intact.
                this.Hide();
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region ---Content_Change---
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;
                bool bHasChecked = false;
                // Checks whether any row is still ticked after the click. If the user just cleared
                // the last one, the clicked box is ticked again so at least one column stays
                // selected.
                foreach(ColumnSettingViewModel model in m_obsColData)
                {
                    if (model.Check == true)
                    {
                        bHasChecked = true;
                        break;
                    }
                }
                if (bHasChecked == false)
                {
                    cb.IsChecked = true;
                }

                // The message carries the whole row collection. Its name ends with the parent's
                // hash code, so only that ReportMonitorView receives it.
                if (this.strType.Equals("Total"))
                {
                    Func.SendMessage(this, Define.MessageType.asynchronous, this.m_obsColData, "ReportMonitor_TotalGrid_ChangeColumnShowHide" + this.parent.GetHashCode().ToString());
                }
                else if (this.strType.Equals("Account"))
                {
                    Func.SendMessage(this, Define.MessageType.asynchronous, this.m_obsColData, "ReportMonitor_AccountGrid_ChangeColumnShowHide" + this.parent.GetHashCode().ToString());
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region --- Button Reset ---
        private void Button_Reset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (ColumnSettingViewModel model in m_obsColData)
                {
                    // Ticks every row, then sets the matching ToDefault flag on the parent before
                    // sending the reset message.
                    model.Check = true;
                }
                if (this.strType.Equals("Total"))
                {
                    this.parent.m_bIsFirstTotalGridToDefault = true;
                    Func.SendMessage(this, Define.MessageType.asynchronous, null, "ReportMonitor_TotalGrid_ResetToDefault" + this.parent.GetHashCode().ToString());
                }
                else if (this.strType.Equals("Account"))
                {
                    this.parent.m_bIsFirstAccountGridToDefault = true;
                    Func.SendMessage(this, Define.MessageType.asynchronous, null, "ReportMonitor_AccountGrid_ResetToDefault" + this.parent.GetHashCode().ToString());
                }
                // Closing is cancelled, so this hides the window.
                this.Close();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        /// <summary>
        /// Adds the class name and the calling method, filled in by CallerMemberName, to the
        /// module's log prefix; for example, a call from Reset is tagged
        /// [ColumnSettingView][Reset].
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            ReportMonitorModule.WriteLog($"[ColumnSettingView][{strCaller}]{strMsg}", bIsException);
        }
    }
}
