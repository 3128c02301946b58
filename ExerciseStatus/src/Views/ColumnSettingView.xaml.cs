/*
 * A dialog that lists the parent grid's columns with a visibility checkbox each, lets the user
 * show or hide columns and stores the choice as "Name:True/False" entries. Reset reads column
 * headers and visibility from the parent grid by display index into two parallel lists, and those
 * lists feed the checkbox collection bound to DataGrid_ColumnSetting. Checkbox changes are sent as
 * a message tagged with the parent's hash code and also applied straight to the parent. The
 * setting is written to UserSetting.ini when the dialog closes through its close button and after
 * SetColumnSetting.
 */
namespace ExerciseStatus.Views;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using Prism.Events;
using ExerciseStatus.ViewModels;
using I4Framework;
using TCoreAPI;
using System.IO;
using System.Linq;

public partial class ColumnSettingView : Window
{
    /// <summary>
    /// Must be set before any handler runs; Initial, CheckBox_Click and Button_Reset_Click read it
    /// without a null check.
    /// </summary>
    public ExerciseStatusView parent;
    private List<String> m_listColumnOrder = new List<string>();
    private List<Boolean> m_listColumnVisibility = new List<Boolean>();
    private ObservableCollection<ColumnSettingViewModel> m_obsColData = new ObservableCollection<ColumnSettingViewModel>();
    private String m_strFile = Prop.AppRootPath + "UserSetting.ini";
    /// <summary>
    /// Limits ReloadColumn to the first time the window becomes visible; later showings only rerun
    /// Reset.
    /// </summary>
    private Boolean m_bIsFirstLoaded = true;

    public ColumnSettingView(ExerciseStatusView view)
    {
        InitializeComponent();
        this.parent = view;
        this.Icon = Application.Current.MainWindow.Icon;
        this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(ColumnSetting_IsVisibleChanged);
        this.DataGrid_ColumnSetting.ItemsSource = m_obsColData;

        // Only the exact value "Dark" switches to the black window style; any other value keeps
        // the default style.
        if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
        {
            this.Style = Func.GetResource("BlackWindow", null) as Style;
        }
    }

    public override void OnApplyTemplate()
    {
        try
        {
            // Template parts that are missing are skipped, so the window still opens without a
            // close button or a drag title bar.
            Button btnClose = this.GetTemplateChild("PART_Close") as Button;

            if (btnClose != null)
            {
                btnClose.Click += new RoutedEventHandler(Button_Close_Click);
            }

            Border borderMove = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (borderMove != null)
            {
                borderMove.MouseLeftButtonDown += new MouseButtonEventHandler(Border_Move_MouseLeftButtonDown);
            }
        }
        catch(Exception ex)
        {
            WriteLog(string.Format("{0}", ex), true);
        }
    }

    private void Button_Close_Click(Object sender, RoutedEventArgs e)
    {
        try
        {
            SaveUserColumnSetting();
            this.Close();
        }
        catch (Exception ex)
        {
            WriteLog(string.Format("{0}", ex), true);
        }
    }

    private void Border_Move_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        try
        {
            
            // DragMove works only while the left mouse button is down, so it is called from the
            // title bar's mouse-down handler; a failure is logged.
            this.DragMove();
        }
        catch (Exception ex)
        {
            WriteLog(string.Format("{0}", ex), true);
        }
    }

    /// <summary>
    /// Sizes both lists to the parent's column count so a column's DisplayIndex can be used
    /// directly as the list index. Every slot starts empty and visible.
    /// </summary>
    private void Initial()
    {
        try
        {
            m_listColumnOrder.Clear();
            m_listColumnVisibility.Clear();
            for (int i = 0; i < parent.myDataGrid.Columns.Count; i++)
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

    private void Reset()
    {
        try
        {
            Initial();
            if (parent != null)
            {
                foreach (DataGridColumn column in parent.myDataGrid.Columns)
                {
                    if (column is DataGridTemplateColumn || column is DataGridTextColumn)
                    {
                        int nDisplayIndex = column.DisplayIndex;
                        // Columns with no header or listed in m_listColumnSettingUnShow keep an
                        // empty name, and empty names are skipped when the checkbox list is built.
                        if (column.Header != null && !parent.m_listColumnSettingUnShow.Contains(column.Header.ToString()))
                        {
                            m_listColumnOrder[nDisplayIndex] = column.Header.ToString();
                            m_listColumnVisibility[nDisplayIndex] = column.Visibility == Visibility.Visible ? true : false;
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

    private void ReloadColumn()
    {
        try
        {
            String strUserColumnSetting = "";
            var astrUserColumnSetting = (from TmpUser in strUserColumnSetting.Split(',') where TmpUser != "" select TmpUser);
            // When the stored entry count differs from the grid's column slots, the list is
            // rebuilt from the current grid in display order.
            if (string.IsNullOrEmpty(strUserColumnSetting) || astrUserColumnSetting.Count() < m_listColumnOrder.Count || astrUserColumnSetting.Count() > m_listColumnOrder.Count)
            {
                m_obsColData.Clear();
                for (int i = 0; i < m_listColumnOrder.Count; i++)
                {
                    String ColumnName = m_listColumnOrder[i];
                    bool bIsShow = false;
                    if(m_listColumnVisibility.Count - 1 >= i)
                    {
                        bIsShow = m_listColumnVisibility[i];
                    }                    
                    if (!string.IsNullOrEmpty(ColumnName))
                    {
                        m_obsColData.Add(new ColumnSettingViewModel(ColumnName, bIsShow));
                    }
                }
            }
            else
            {
                m_obsColData.Clear();
                foreach (String str in astrUserColumnSetting)
                {
                    // Each entry is "Name:Flag", and only the exact text "True" counts as shown;
                    // an entry with no colon throws and is logged.
                    String ColumnName = str.Split(':')[0];
                    Boolean bIsShow = str.Split(':')[1] == "True" ? true : false;
                    m_obsColData.Add(new ColumnSettingViewModel(ColumnName, bIsShow));
                }
            }
        }
        catch (Exception ex)
        {
            WriteLog(string.Format("{0}", ex), true);
        }
    }

    /// <summary>
    /// Lists shown columns first in display order and hidden columns after them. With A visible, B
    /// hidden and C visible, the list becomes A, C, B, and it is then saved.
    /// </summary>
    public void SetColumnSetting()
    {
        try
        {
            Reset();
            m_obsColData.Clear();

            int nIndex = 0;
            for (int i = 0; i < m_listColumnOrder.Count; i++)
            {
                String ColumnName = m_listColumnOrder[i];
                bool bIsShow = false;
                if (m_listColumnVisibility.Count - 1 >= i)
                {
                    bIsShow = m_listColumnVisibility[i];
                }
                if (!string.IsNullOrEmpty(ColumnName))
                {
                    if(!bIsShow)
                    {
                        m_obsColData.Add(new ColumnSettingViewModel(ColumnName, bIsShow));
                    }
                    else
                    {
                        m_obsColData.Insert(nIndex,new ColumnSettingViewModel(ColumnName, bIsShow));
                        nIndex += 1;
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

    private void SaveUserColumnSetting()
    {
        try
        {
            List<String> ColumnSetting = new List<string>();
            foreach (ColumnSettingViewModel data in m_obsColData)
            {
                ColumnSetting.Add(string.Format("{0}:{1}", data.Name, data.Check));
            }
            // The setting is written only when UserSetting.ini already exists; the file is never
            // created here.
            if (File.Exists(m_strFile))
            {
                Util.WriteString("ExerciseStatus", "ExerciseStatus_UserColumnSetting", String.Join(",", ColumnSetting), m_strFile);
            }
        }
        catch (Exception ex)
        {
            WriteLog(string.Format("{0}", ex), true);
        }
    }

    private void ColumnSetting_IsVisibleChanged(Object sender, DependencyPropertyChangedEventArgs e)
    {
        try
        {
            if (this.Visibility == Visibility.Visible)
            {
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
            WriteLog(string.Format("{0}", ex), true);
        }

    }

    /// <summary>
    /// If unchecking leaves no column checked, the clicked box is checked again, so at least one
    /// column stays visible.
    /// </summary>
    private void CheckBox_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            CheckBox cb = sender as CheckBox;
            bool bHasCheck = false;
            foreach(ColumnSettingViewModel data in m_obsColData)
            {
                if(data.Check)
                {
                    bHasCheck = true;
                    break;
                }
            }
        
            if(!bHasCheck)
            {
                cb.IsChecked = true;
            }

            // The topic ends with the parent's hash code, which ties the message to this dialog's
            // own grid instance.
            Func.SendMessage(this, I4Framework.Define.MessageType.Widget_Refresh, m_obsColData, "ExerciseStatus_ChangeColumnShowHide" + parent.GetHashCode().ToString());
            parent.ChangeColumnShowHide(m_obsColData);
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
            foreach (ColumnSettingViewModel data in m_obsColData)
            {
                data.Check = true;
            }
            // Sets the parent's default flag before sending the reset message tagged with the
            // parent's hash code. This close path does not call SaveUserColumnSetting.
            parent.m_bIsFirstToDefault = true;
            Func.SendMessage(this, I4Framework.Define.MessageType.Widget_Refresh, null, "ExerciseStatus_ResetToDefault" + parent.GetHashCode().ToString());
            this.Close();
        }
        catch (Exception ex)
        {
            WriteLog(string.Format("{0}", ex), true);
        }
    }

    /// <summary>
    /// CallerMemberName fills in the calling method's name, so each log line shows which handler
    /// failed.
    /// </summary>
    private void WriteLog(String strMsg, Boolean bIsException = false, [CallerMemberName] String strCaller = null)
    {
        ExerciseStatusModule.WriteLog("[ExerciseStatusView][" + strCaller + "]" + strMsg, bIsException);
    }
}
