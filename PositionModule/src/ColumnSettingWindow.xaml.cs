/*
 * Lets the user choose which columns of a position DataGrid are shown. Each column appears as a
 * checkable ColumnData row, and the choices are saved to UserSetting.ini under
 * PositionModule_UserColumnSetting as comma-separated Name:True/False pairs. When the window
 * becomes visible, reset reads the grid's column headers and visibility into two lists indexed by
 * display position. On the first showing, ReloadColumns then merges the saved choices into the
 * rows. Check box clicks pass the grid to the parent's ModifyColumnSetting and refresh the
 * tri-state select-all box. The row list colDatas is static, so every instance of this window
 * binds to and edits the same collection.
 */
using I4Framework;
using PositionModule.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.ObjectModel;
using TCoreAPI;
namespace PositionModule
{
    /// <summary>
    /// ColumnSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ColumnSettingWindow : Window, INotifyPropertyChanged
    {
        protected void Notify(String propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        /// <summary>
        /// The owning position view. Its Session is used to read and write the settings file, and
        /// its ModifyColumnSetting is called after check changes.
        /// </summary>
        public PositionView parent;
        /// <summary>
        /// The grid whose columns are listed; reset reads each column's Header, DisplayIndex and
        /// Visibility from it.
        /// </summary>
        private DataGrid UDataGrid;
        /// <summary>
        /// Static and shared by all windows of this type: the rows bound to myDataGrid, one per
        /// named column, so rows and their Check values outlive a single window.
        /// </summary>
        public static ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Header name for each display position, filled by reset. Slots for non-text columns or
        /// empty headers stay "" and produce no row.
        /// </summary>
        public List<string> list_column_order = new List<string>();
        /// <summary>
        /// Whether the column at the same display position is Visible; unfilled slots keep the
        /// default true.
        /// </summary>
        public List<bool> list_column = new List<bool>();
        /// <summary>
        /// Settings file under the application root; ReloadColumns reads from it only when it
        /// exists.
        /// </summary>
        private string m_strFile = Prop.AppRootPath + "UserSetting.ini";

        /// <summary>
        /// Makes ReloadColumns run only the first time this instance becomes visible.
        /// </summary>
        private bool firstLoad = true;
        public ColumnSettingWindow(PositionView p, DataGrid datagrid)
        {
            try
            {
                InitializeComponent();
                this.parent = p;
                UDataGrid = datagrid;
                this.DataContext = this;
                // Owned by the main window, and it takes that window's icon.
                this.Owner = Application.Current.MainWindow;
                this.Icon = Application.Current.MainWindow.Icon;
                this.IsVisibleChanged += ColumnSettingWindow_IsVisibleChanged;

                // With the Dark extended resources the window is switched to the BlackWindow
                // style.
                if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
                {
                    this.Style = Func.GetResource("BlackWindow") as Style;
                }
                // Because the source is the static collection, rows built by an earlier window
                // show up at once.
                myDataGrid.ItemsSource = colDatas;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        private void ColumnSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
          
            
        }

        /// <summary>
        /// Sizes both lists to the grid's column count so any DisplayIndex can be written by index;
        /// every slot starts with an empty name and as visible.
        /// </summary>
        private void Initial()
        {
            list_column_order.Clear();
            list_column.Clear();
            for (int i = 0; i < this.UDataGrid.Columns.Count; i++)
            {
                list_column_order.Add("");
                list_column.Add(true);
            }
        }

        /// <summary>
        /// Rebuilds the two lists from the grid's current state. Only DataGridTextColumn columns
        /// with a non-empty header are recorded, each at its DisplayIndex, so the lists follow
        /// on-screen order rather than declaration order. For example, columns declared X then Y,
        /// with Y dragged to the front, give [Y, X].
        /// </summary>
        private void reset()
        {
            try
            {
                Initial();

                // Without a parent no column is read, and every slot keeps its empty name.
                if (this.parent != null)
                {
                    foreach (var Column in this.UDataGrid.Columns)
                    {
                        if (Column is System.Windows.Controls.DataGridTextColumn)
                        {
                            if (!string.IsNullOrEmpty(Column.Header.ToString()))
                            {
                                int index = Column.DisplayIndex;
                                this.list_column_order[index] = Column.Header.ToString();
                                if (Column.Visibility == Visibility.Visible)
                                    this.list_column[index] = true;
                                else
                                    this.list_column[index] = false;
                            }
                        }
                    }
                }
                // Refreshes the select-all box from colDatas, which at this point still holds the
                // rows from before this reset.
                UpdateAllCheckedStatus();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Fires on both show and hide; only becoming Visible refreshes. Later showings refresh
        /// just the two lists through reset and leave colDatas unchanged.
        /// </summary>
        private void ColumnSettingWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)//显示设置contextMenu的弹出界面
        {
            try
            {
                if (this.Visibility == Visibility.Visible)
                {
                    reset();
                    if(firstLoad)
                    {
                        firstLoad = false;
                        ReloadColumns();
                    }

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Rebuilds colDatas with checked columns first, each group in display order, then saves.
        /// Example: with display order A visible, B hidden, C visible, A is inserted at 0
        /// (selectedindex becomes 1). B is then appended, giving [A, B], and C is inserted at 1,
        /// giving [A, C, B].
        /// </summary>
        public void SetColumnSetting()
        {
            try
            {
                reset();
                colDatas.Clear();
                int selectedindex = 0;
                for (int index = 0; index < list_column_order.Count; index++)
                {
                    string order = list_column_order[index];
                    bool check = false;
                    // Takes the visibility only when list_column has an entry at this index;
                    // otherwise the row is unchecked.
                    if (list_column.Count - 1 >= index)
                    {
                        check = list_column[index];
                    }

                    if (!string.IsNullOrEmpty(order))
                    {                        
                        if (check == false)
                        {
                            colDatas.Add(new ColumnData(order, check));
                        }
                        else
                        {
                            colDatas.Insert(selectedindex, new ColumnData(order, check));
                            selectedindex++;
                        }
                    }
                }
                // Saving here writes the checked-first order to the file.
                SaveUserColumnSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }


        /// <summary>
        /// Builds colDatas in the grid's display order. Each row's Check comes from the saved pair
        /// when the name is found, and from the column's current visibility otherwise. Example:
        /// saved "A:True,B:False" with A hidden, B visible and C visible gives A checked, B
        /// unchecked and C checked. Saved names absent from the grid are ignored, and the saved
        /// order is not used.
        /// </summary>
        private void ReloadColumns()
        {
            try
            {
                string strUserColumnInfo = null;
                // With no file, strUserColumnInfo stays null and every row falls back to the
                // grid's visibility.
                if (System.IO.File.Exists(m_strFile))
                {
                    strUserColumnInfo = TCoreAPI.Util.ReadString(parent.Session, "PositionModule_UserColumnSetting", "", m_strFile, "utf-8");
                }

                string[] array_Columns = null;
                if (!string.IsNullOrEmpty(strUserColumnInfo))
                {
                    array_Columns = strUserColumnInfo.Split(',');
                }

                Dictionary<string, bool> action = new Dictionary<string, bool>();

                try
                {
                    if (array_Columns != null)
                    {
                        foreach (var item in array_Columns)
                        {
                            // An item with no ':' throws on nameAndValue[1]; the inner catch logs
                            // it, and only the pairs parsed before it are kept. Only the exact
                            // text "True", as written by bool formatting in SaveUserColumnSetting,
                            // counts as checked. A repeated name keeps its last value.
                            var nameAndValue = item.Split(':');
                            var key = nameAndValue[0];
                            var val = nameAndValue[1] == "True" ? true : false;
                            action[key] = val;
                        }
                    }
                }
                catch (Exception ex)
                {
                    TCoreAPI.Logger.Exception(this, ex);
                }
                List<string> result = new List<string>();
                colDatas.Clear();
                for (int index = 0; index < list_column_order.Count; index++)
                {
                    string order = list_column_order[index];
                    bool check = false;
                    if (action.TryGetValue(order, out bool did))
                    {
                        check = did;
                    }
                    else if (list_column.Count - 1 >= index)
                    {
                        check = list_column[index];
                    }

                    // Slots with an empty name add no row.
                    if (!string.IsNullOrEmpty(order))
                    {
                        colDatas.Add(new ColumnData(order, check));
                    }
                }
                UpdateAllCheckedStatus();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Collects the non-empty headers of both text and template columns, in the grid's Columns
        /// collection order rather than display order.
        /// </summary>
        private List<string> GetAllColumnHeader(DataGrid dataGrid)//获取持仓界面可用DataGrid参数headername
        {
            List<string> orders = new List<string>();
            foreach (var Column in dataGrid.Columns)
            {
                if (Column is System.Windows.Controls.DataGridTextColumn)
                {
                    System.Windows.Controls.DataGridTextColumn col = (System.Windows.Controls.DataGridTextColumn)Column;
                    if (col.Header != null && !string.IsNullOrEmpty(col.Header.ToString()))
                    {
                        orders.Add(col.Header.ToString());
                    }
                }
                else if (Column is System.Windows.Controls.DataGridTemplateColumn)
                {
                    System.Windows.Controls.DataGridTemplateColumn col = (System.Windows.Controls.DataGridTemplateColumn)Column;
                    if (col.Header != null && !string.IsNullOrEmpty(col.Header.ToString()))
                    {
                        orders.Add(col.Header.ToString());
                    }
                }
            }

            return orders;
        }

        /// <summary>
        /// Hooks the template's PART_Close button and PART_TITLEBAR border when the current
        /// template provides them; absent parts are skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            var btn_close = this.GetTemplateChild("PART_Close") as Button;
            if (btn_close != null)
            {
                btn_close.Click += btn_close_Click;
            }

            var btn_TITLEBAR = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (btn_TITLEBAR != null)
            {
                btn_TITLEBAR.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Holding the left button on the title bar drags the window.
            DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)//关闭pop窗口的按钮设置
        {
            // Saves before closing so the file holds the rows' current order and checks.
            SaveUserColumnSetting();
            this.Close();
        }
        /// <summary>
        /// Keeps at least one column checked: if no row is checked after this click, the clicked
        /// box is set back to checked. The parent is then asked to apply the grid, and the
        /// select-all box is refreshed.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            bool b = false;
            foreach (ColumnData data in colDatas)
            {
                if (data.Check)
                {
                    b = true;
                    break;
                }
            }
            if (!b) chk.IsChecked = true;
            if (this.parent != null)
            {
                this.parent.ModifyColumnSetting(this.UDataGrid);
            }
            UpdateAllCheckedStatus();
        }
        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            // 按钮处理
            string tag = "";
            if (sender is Button)
            {
                tag = ((Button)sender).Tag.ToString();
            }
            if (sender is CheckBox)
            {
                tag = ((CheckBox)sender).Tag.ToString();
            }
 
            // Tag "1" shows a notice dialog with only the confirm button visible; its text comes
            // from resource NewOrderBox.k513, with literal \n turned into line breaks. Any other
            // tag broadcasts PositionModule_ResetToDefault and closes this window.
            if (tag == "1")
            {
                (new DialogWindow(false)
                {
                    Owner = Application.Current.MainWindow,
                    txtBlock1 = { Text = Func.GetResource("NewOrderBox.k513", "重启软件后生效!").ToString().Replace("\\n", "\r\n") },
                    btn_no = { Visibility = Visibility.Hidden },
                }).ShowDialog();
            }
            else
            {
                Func.SendMessage(this, Define.MessageType.PositionModule_ResetToDefault, null, "PositionModule_ResetToDefault");
                this.Close();
            }
        }
        /// <summary>
        /// Writes all rows in colDatas order as Name:Check joined by commas, e.g.
        /// "Qty:True,Price:False", using utf-8. Failures are logged, not thrown.
        /// </summary>
        private void SaveUserColumnSetting()
        {
            try
            {
                List<string> result = new List<string>();
                foreach (ColumnData data in colDatas)
                {
                    result.Add($"{data.Name}:{data.Check}");
                }

                TCoreAPI.Util.WriteString(parent.Session, "PositionModule_UserColumnSetting", String.Join(",", result), m_strFile, "utf-8");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void checkBox_all_Click(object sender, RoutedEventArgs e)
        {
            bool? bOn = (sender as CheckBox).IsChecked;
            // Anything other than true, including the indeterminate null, unchecks every row.
            if (bOn != null && bOn == true)
            {
                foreach (ColumnData data in colDatas)
                {
                    data.Check = true;
                }
            }
            else
            {
                foreach (ColumnData data in colDatas)
                {
                    data.Check = false;
                }
            }

            if (this.parent != null)
            {
                this.parent.ModifyColumnSetting(this.UDataGrid);
            }
        }

        /// <summary>
        /// Shows true when every row is checked, false when none is, and null (indeterminate) for a
        /// mix. An empty colDatas leaves both flags true and shows checked.
        /// </summary>
        private void UpdateAllCheckedStatus()
        {
            bool bAlwaysChecked = true;
            bool bAlwaysUnChecked = true;
            foreach (ColumnData data in colDatas)
            {
                if (data.Check == false)
                {
                    bAlwaysChecked = false;
                }

                if (data.Check == true)
                {
                    bAlwaysUnChecked = false;
                }
            }

            if (bAlwaysChecked == true)
            {
                checkBox_all.IsChecked = true;
            }
            else if (bAlwaysUnChecked == true)
            {
                checkBox_all.IsChecked = false;
            }
            else
            {
                checkBox_all.IsChecked = null;
            }
        }
    }

    /// <summary>
    /// One row of the column list: a header name and whether that column is shown. Both properties
    /// notify only when the value actually changes.
    /// </summary>
    public class ColumnData : INotifyPropertyChanged
    {
        private bool _Check;
        private string _Name;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(String propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// The second argument is the initial Check value; the fields are set directly, so no
        /// notification is raised.
        /// </summary>
        public ColumnData(string name, bool call)
        {
            this._Name = name;
            this._Check = call;
        }

        /// <summary>
        /// 占位符,防止DataGrid里面的第一列显示bug
        /// </summary>
        public string RowTitle { get { return ""; } set { } }

        public bool Check
        {
            get { return _Check; }
            set
            {
                if (_Check != value)
                {
                    _Check = value;
                    Notify("Check");
                }
            }
        }

        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    Notify("Name");
                }
            }
        }
    }
}
