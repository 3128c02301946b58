/*
 * Lets the user choose which tabs of a parent control's tab control are shown, and in what order,
 * through rows of ColumnData bound to a DataGrid. Each time the window becomes visible, Reset
 * copies every tab's Tag and visibility from the parent by tab position. On the first showing
 * only, ReloadColumns rebuilds the rows from a comma-separated "Tag:True/False" list kept in an
 * INI file. Checkbox clicks restart a one-shot timer, which later broadcasts the row collection as
 * an event-aggregator message. Closing the window writes the rows back to the INI key, and the
 * restore button checks every row and overwrites that key with null.
 */
using OptionSheets.Views;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;


namespace OptionQuoteSheets.Views
{
    /// <summary>
    /// ColumnSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ColumnSettingWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        public OptionSheets.UserControl2 parent;
        /// <summary>
        /// One-shot timer created on first use and pushed back on later clicks, so a burst of
        /// clicks yields one broadcast.
        /// </summary>
        private System.Threading.Timer changeColumeShowHideTimer;
        /// <summary>
        /// Static, so every instance of this window binds and clears the same rows, and the same
        /// object is what the broadcast hands to listeners.
        /// </summary>
        public static ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();
        /// <summary>
        /// Parallel to list_column: slot n holds the Tag of the tab at position n in the parent's
        /// tab control.
        /// </summary>
        public List<string> list_column_order = new List<string>();
        /// <summary>
        /// Slot n is true when the tab at position n is Visible.
        /// </summary>
        public List<bool> list_column = new List<bool>();
        /// <summary>
        /// INI file under the application root, read by ReloadColumns and written by
        /// SaveUserColumnSetting and the restore button.
        /// </summary>
        private string m_strFile = I4Framework.Prop.AppRootPath + "UserSetting.ini";
        /// <summary>
        /// Cleared on the first visible showing, so the saved file order is applied once rather
        /// than on every showing.
        /// </summary>
        private bool m_bIsFirstLoad = true;
        /// <summary>
        /// Any exception here is logged rather than thrown, so a failed constructor can still
        /// return a window that is only partly set up.
        /// </summary>
        public ColumnSettingWindow(OptionSheets.UserControl2 p)
        {
            try
            {
                InitializeComponent();

                parent = p;
                // Binding expressions in the XAML resolve against the window itself.
                this.DataContext = this;
                this.Owner = Application.Current.MainWindow;
                this.Icon = Application.Current.MainWindow.Icon;

                // The grid shows the static collection directly, so rebuilding colDatas updates
                // the grid without rebinding.
                myDataGrid.ItemsSource = colDatas;

                //redmine 3323  页签设定在数据加载完成前，数据为空，数据加载完在显示，但是仍然会闪烁一下
                this.IsVisibleChanged += ColumnSetting_IsVisibleChanged;

                string color = I4Framework.Func.GetAppCommonProperty("AppExtendedResources", "").ToString();
                // The dark window style is applied only when the application resource setting is
                // exactly "Dark".
                if (color == "Dark")
                {
                    this.Style = I4Framework.Func.GetResource("BlackWindow", null) as Style;
                }

                // The second argument is the fallback text used when the resource key is not
                // found.
                this.Title = I4Framework.Func.GetResource("OptionSheets.TabSetting", "页签设定").ToString();
                this.btn_restore.Content = I4Framework.Func.GetResource("OptionSheets.RestoreToDefault", "还原默认").ToString();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Fills both lists with one placeholder per tab ("" and true), so Reset can assign by
        /// index; a tab without a Tag keeps these placeholders.
        /// </summary>
        void DataInitialize()
        {
            list_column_order.Clear();
            list_column.Clear();
            for (int i = 0; i < parent.tabControl.Items.Count; i++)
            {
                list_column_order.Add("");
                list_column.Add(true);
            }
        }

        /// <summary>
        /// Rebuilds the tag and visibility snapshot from the parent's tabs, keeping the tab
        /// control's current order.
        /// </summary>
        public void Reset()
        {
            try
            {
                DataInitialize();

                if (parent != null)
                {
                    foreach (var ii in parent.tabControl.Items)
                    {
                        TabItem i = ii as TabItem;
                        if (i != null && i.Tag != null)
                        {
                            // The position in the tab control, not the loop count, picks the slot,
                            // so the snapshot follows the order of the main screen.
                            int index = parent.tabControl.Items.IndexOf(i);
                            //redmine 4463  防止部署文件更新后，改变了ini文件的页签顺序,和主界面的页签对应起来
                            list_column_order[index] = i.Tag.ToString();
                            var visible = i.Visibility;
                            // Hidden and Collapsed both count as not shown.
                            if (visible == Visibility.Visible)
                            {
                                list_column[index] = true;
                            }
                            else
                            {
                                list_column[index] = false;
                            }
                        }
                    }
                }

                //CheckAll状态随列显示数据变动重置
                UpdateAllCheckedStatus();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 重置各页签属性，重要
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColumnSetting_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (this.Visibility == Visibility.Visible)
                {
                    // The snapshot must be fresh before ReloadColumns, which uses
                    // list_column_order and list_column in its fallback path.
                    Reset();

                    //control加载时m_bIsFirstLoad是true，但是客户端登录以后又会设置页签的属性导致顺序变化，需要再次调用
                    if (m_bIsFirstLoad)
                    {
                        m_bIsFirstLoad = false;
                        ReloadColumns();
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 设置定制
        /// </summary>
        public void SetColumnSetting()
        {
            try
            {
                Reset();

                colDatas.Clear();
                int iCount = 0;
                for (int i = 0; i < list_column_order.Count; i++)
                {
                    string colname = list_column_order[i];
                    string title = "";
                    // A tab whose header is a StackPanel takes its title from the first child
                    // TextBlock; any other header uses its ToString text.
                    foreach (TabItem item in parent.tabControl.Items)
                    {
                        if (item.Tag != null && item.Tag.ToString() == colname)
                        {
                            StackPanel header = item.Header as StackPanel;
                            if (header != null)
                            {
                                TextBlock text = header.Children[0] as TextBlock;
                                if (text != null)
                                {
                                    title = text.Text;
                                }
                            }
                            else
                            {
                                title = item.Header.ToString();
                            }
                        }
                    }

                    //为新权限增加ViewModel权限判断，OptionQuoteSheets.Views.MainControl.gobalSetting是在mainimage中初始化的
                    if (OptionSheets.Views.MainControl.gobalSetting.GetWidgetPermission("EvaVol") != "1" || !OptionSheets.Views.MainControl.gobalSetting.HasTG)
                    {
                        if (colname == "WingModel")
                        {
                            continue;
                        }
                    }

                    bool check = false;
                    // Guards the index, so a missing visibility entry means unchecked.
                    if (list_column.Count - 1 >= i)
                    {
                        check = list_column[i];
                    }

                    // Tabs with no title found, including untagged placeholders, get no row.
                    if (!string.IsNullOrEmpty(title))
                    {
                        //redmine 5293 隐藏的页签，添加到尾部
                        if (check == false)
                        {
                            colDatas.Add(new ColumnData(title, colname, check));
                        }
                        else
                        {
                            //redmine 4565 显示的页签根据顺序添加到前端
                            colDatas.Insert(iCount, new ColumnData(title, colname, check));
                            iCount++;
                        }
                    }
                }

                // Persists the new order at once, so a later ReloadColumns reads this layout.
                SaveUserColumnSetting();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 显示页签列表顺序
        /// </summary>
        private void ReloadColumns()
        {
            try
            {
                //redmine 4237 首次读取将顺序固定为默认，所以要加载页签设定文件
                string strData = "";
                if (System.IO.File.Exists(this.m_strFile))
                {
                    // Reads the same section and key that SaveUserColumnSetting and the restore
                    // button write.
                    strData = TCoreAPI.Util.ReadString("OptionQuoteSheets", "OptionQuoteSheets_UserColumnSetting2", "", this.m_strFile, "utf-8", 1024);
                }
                string[] datas = null;
                if (!string.IsNullOrEmpty(strData))
                {
                    datas = strData.Split(new char[] { ',' });
                }

                // Adds an entry with the value True for each tagged tab missing from the saved
                // list, so tabs added since the last save still get a row.
                if (datas != null)
                {
                    List<string> listReadValues = datas.ToList();
                    foreach (var ii in parent.tabControl.Items)
                    {
                        TabItem i = ii as TabItem;
                        if (i.Tag != null)
                        {
                            //用于新增页签，重启保存修改后的定制列表入ini文件
                            bool bNeedAdd = false;
                            foreach (string val in listReadValues.ToList())
                            {
                                var sss = val.Split(new char[] { ':' });
                                string strTag = sss[0];
                                // An entry without a colon throws here, and the outer catch logs
                                // it while leaving colDatas unchanged.
                                string strCheck = sss[1];
                                if (strTag == i.Tag.ToString())
                                {
                                    bNeedAdd = true;
                                    break;
                                }
                            }
                            if (!bNeedAdd)
                            {
                                listReadValues.Add(i.Tag.ToString() + ":" + bool.TrueString);
                            }
                        }
                    }
                    if (listReadValues.Any())
                    {
                        // Turns the extended list back into the array used below.
                        datas = string.Join(",", listReadValues).Split(new char[] { ',' });
                    }
                }

                //首次加载固定列表为默认顺序
                if (string.IsNullOrEmpty(strData) || datas.Count() != list_column_order.Count)
                {
                    //首次读取初始化
                    colDatas.Clear();
                    // Unlike SetColumnSetting, this path keeps plain tab order and does not move
                    // hidden tabs to the end.
                    for (int i = 0; i < list_column_order.Count; i++)
                    {
                        var colname = list_column_order[i];
                        string title = "";
                        foreach (TabItem item in parent.tabControl.Items)
                        {
                            if (item.Tag != null && item.Tag.ToString() == colname)
                            {
                                StackPanel header = item.Header as StackPanel;
                                if (header != null)
                                {
                                    TextBlock text = header.Children[0] as TextBlock;
                                    if (text != null)
                                    {
                                        title = text.Text;
                                    }
                                }
                                else
                                {
                                    title = item.Header.ToString();
                                }
                            }
                        }

                        //为新权限增加ViewModel权限判断，OptionQuoteSheets.Views.MainControl.gobalSetting是在mainimage中初始化的
                        if (OptionSheets.Views.MainControl.gobalSetting.GetWidgetPermission("EvaVol") != "1" || !OptionSheets.Views.MainControl.gobalSetting.HasTG)
                        {
                            if (colname == "WingModel")
                            {
                                continue;
                            }
                        }
                        bool check = false;
                        if (list_column.Count - 1 >= i)
                        {
                            check = list_column[i];
                        }
                        if (!string.IsNullOrEmpty(title))
                        {
                            colDatas.Add(new ColumnData(title, colname, check));
                        }
                    }
                }
                else //加载默认文件
                {
                    colDatas.Clear();
                    // Rows follow the saved order; an entry with no matching tab is still added,
                    // with an empty title.
                    foreach (var data in datas)
                    {
                        var colname = data.Split(new char[] { ':' })[0];
                        string title = "";
                        foreach (TabItem item in parent.tabControl.Items)
                        {
                            if (item.Tag != null && item.Tag.ToString() == colname)
                            {
                                StackPanel header = item.Header as StackPanel;
                                if (header != null)
                                {
                                    TextBlock text = header.Children[0] as TextBlock;
                                    if (text != null)
                                    {
                                        title = text.Text;
                                    }
                                }
                                else
                                {
                                    title = item.Header.ToString();
                                }
                            }
                        }

                        if (OptionSheets.Views.MainControl.gobalSetting.GetWidgetPermission("EvaVol") != "1" || !OptionSheets.Views.MainControl.gobalSetting.HasTG)
                        {
                            if (colname == "WingModel")
                            {
                                continue;
                            }
                        }
                        // Only the exact text "True" counts as checked, which matches how
                        // SaveUserColumnSetting formats booleans.
                        bool check = data.Split(new char[] { ':' })[1] == bool.TrueString ? true : false;
                        //不管是否在列数据中显示，都加入到定制列表中，redmine 944 反馈的定制列表中缺少了 账户总权益，持仓盈亏，权益精度 3个列的问题
                        colDatas.Add(new ColumnData(title, colname, check));
                    }
                }
                UpdateAllCheckedStatus();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Hooks the close button and title bar from the window's template; if the template lacks
        /// either part, that handler is not attached.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button btn = this.GetTemplateChild("PART_Close") as Button;
            if (btn != null)
            {
                btn.Click += btn_close_Click;
            }


            Border b = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (b != null)
            {
                b.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be down, which holds because it runs from
            // MouseLeftButtonDown on the title bar.
            this.DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
           // Saves before closing, so the current row order and checks reach the INI file.
           SaveUserColumnSetting();
            this.Close();
        }
         
        /// <summary>
        /// If no row is checked after the click, the clicked box is set checked again, so the last
        /// shown tab cannot be cleared; the timer is then restarted.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;
                bool bIsHasSelected = false;
                foreach (var item in colDatas)
                {
                    if (item.Check)
                    {
                        bIsHasSelected = true;
                        break;
                    }
                }
                if (!bIsHasSelected)
                {
                    cb.IsChecked = true;
                }
                UpdateAllCheckedStatus();
                StartcCangeColumeShowHideTimer();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 用于 页签设定中select all和cancel all会触发10次,iocpQuoteClient也会有卡顿
        /// </summary>
        private void StartcCangeColumeShowHideTimer()
        {
            try
            {
                // Due time is 1000 ms and period 0, so the callback fires once, one second after
                // the last click.
                if (changeColumeShowHideTimer == null)
                {
                    changeColumeShowHideTimer = new System.Threading.Timer(DoChangeColumnShowHide, null, 1000, 0);
                }
                else
                {
                    changeColumeShowHideTimer.Change(1000, 0);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, not the UI thread, and sends the live shared collection
        /// under the name "OptionQuoteSheets_ChangeColumnShowHide".
        /// </summary>
        private void DoChangeColumnShowHide(object state)
        {
            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.EVENTAGGERGATOR, colDatas, "OptionQuoteSheets_ChangeColumnShowHide");
        }

        /// <summary>
        /// Writes the rows in their current order as "Tag:Check" pairs joined by commas, for
        /// example "A:True,B:False", the format ReloadColumns reads back.
        /// </summary>
        private void SaveUserColumnSetting()
        {
            try
            {
                //保存，默认全部显示
                List<string> list = new List<string>();
                foreach (var item in colDatas)
                {
                    list.Add(string.Format("{0}:{1}", item.Tag, item.Check));
                }

                //redmine 2615 用户设置更命名标识
                TCoreAPI.Util.WriteString("OptionQuoteSheets", "OptionQuoteSheets_UserColumnSetting2", string.Join(",", list), this.m_strFile, "utf-8");
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// An indeterminate state (null) is treated like unchecked, so every row is cleared.
        /// </summary>
        private void checkBox_all_Click(object sender, RoutedEventArgs e)
        {
            bool? b = (sender as CheckBox).IsChecked;
            if (b == true)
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

        private void UpdateAllCheckedStatus()
        {
        }

        /// <summary>
        /// Checks every row, overwrites the saved list with null, and starts the timer before
        /// closing, so the all-shown broadcast still fires after the window is gone.
        /// </summary>
        private void btn_restore_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in colDatas)
            {
                item.Check = true;
            }

            TCoreAPI.Util.WriteString("OptionQuoteSheets", "OptionQuoteSheets_UserColumnSetting2", null, this.m_strFile, "utf-8");
            StartcCangeColumeShowHideTimer();
            this.Close();
        }
    }

    /// <summary>
    /// Row model for one tab: display title, tab Tag, and shown flag; each setter raises
    /// PropertyChanged only when the value actually changes, and the constructor raises none.
    /// </summary>
    public class ColumnData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        private bool _Check;
        private string _Name;
        private string _Tag;
        public ColumnData(string name, string tag, bool call)
        {
            _Name = name;
            _Tag = tag;
            _Check = call;
        }
        /// <summary>
        /// Always returns an empty string, and assignments are ignored.
        /// </summary>
        public string RowTitle { get { return ""; } set{} }
        public bool Check
        {
            get
            {
                return _Check;
            }
            set
            {
                if (_Check == value)
                    return;
                _Check = value;
                Notify("Check");
            }
        }
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                if (_Name == value)
                    return;
                _Name = value;
                Notify("Name");
            }
        }
        public string Tag
        {
            get { return _Tag; }
            set
            {
                if (_Tag == value)
                    return;
                _Tag = value;
                Notify("Tag");
            }
        }
    }
}
