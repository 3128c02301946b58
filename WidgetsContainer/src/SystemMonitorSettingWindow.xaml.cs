/*
 * Edits the system alert settings and keeps them in an INI file next to the entry assembly, one
 * section per setting named by the time it was added. Add and Edit open an input panel and disable
 * the grid. OK writes the value into a MonitorData row, closes the panel and saves every row,
 * while ticking Enable on a row saves only that row through its link back to this window. Each
 * save made outside a load sends "SystemMonitorSettingUpdate" with the affected type, or -1 after
 * a full save. Closing only hides the window, and the settings are read from the file when it
 * loads.
 */
using I4Framework;
using static I4Framework.Define;
using Predefine.Domains.Infrastructure.ConfigData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;

namespace WidgetsContainer
{
    /// <summary>
    /// SystemMonitorSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SystemMonitorSettingWindow : Window
    {
        /// <summary>
        /// The alert type being added or edited, taken from the combo box or from the edited row;
        /// only type 0 has an input panel.
        /// </summary>
        private int m_type;
        /// <summary>
        /// Null or empty means OK adds a new row; otherwise it holds the add time of the row being
        /// edited.
        /// </summary>
        private string m_addTime = "";
        string file = "";
        private ObservableCollection<MonitorData> monitorDatas = new ObservableCollection<MonitorData>();

        public SystemMonitorSettingWindow()
        {
            InitializeComponent();
            System.IO.FileInfo execFile = new System.IO.FileInfo(Assembly.GetEntryAssembly().Location);
            file = execFile.Directory.FullName + "\\SystemMonitorSetting.ini";

            DataContext = this;
            // The grid is bound to the observable collection, so rows that are added or removed
            // appear at once.
            dataGrid.ItemsSource = monitorDatas;

            OnApplyTemplate();

            // DarkTheme Refactor
            if (string.Concat(Func.GetAppCommonProperty("AppExtendedResources", "")) == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }

            Title = Func.GetResource("SystemMonitorSettingWindow.Title", "系统警示"); // 26638 -	檢視 > 警示未翻譯成英文版
        }
        public override void OnApplyTemplate()
        {
            Button btn_close = this.GetTemplateChild("PART_Close") as Button;
            if (btn_close != null)
            {
                btn_close.Click += btn_close_Click;
            }

            Border bdr_title = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr_title != null)
            {
                bdr_title.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Hides rather than closes, the same as Window_Closing, so the instance and its rows
            // stay in use.
            Hide();
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            m_type = comboBox_type.SelectedIndex;
            // Clearing the add time puts btn_ok_Click into add mode.
            m_addTime = null;
            // Only one row is allowed per type: if that type already has a row, a dialog showing
            // just one button appears and the panel stays closed.
            MonitorData existMonitorData = monitorDatas.FirstOrDefault(x => x.Type == m_type);
            if (existMonitorData != null)
            {
                TCoreAPI.DialogWindow RemindWindow = new DialogWindow(false);
                RemindWindow.txtBlock1.Text = Func.GetResource("SystemMonitorSettingWindow.DataDuplicate", "不可重复设定");
                RemindWindow.Owner = this;
                RemindWindow.btn_no.Visibility = Visibility.Collapsed;
                RemindWindow.ShowDialog();
                return;
            }
            if (m_type == 0)
            {
                border_add_type0.Visibility = Visibility.Visible;
            }
            // The grid stays disabled until btn_no_Click enables it again, whether the user
            // confirms or cancels.
            grid.IsEnabled = false;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Hide();
            // Cancelling the close keeps the window alive in a hidden state.
            e.Cancel = true;
        }

        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // For any type other than 0, OK changes no row but still closes the panel and saves
            // all rows.
            if (m_type == 0)
            {
                // Reads the nullable value, and an empty box saves nothing. Minimum="0"
                // keeps it at or above zero.
                if (!decimalUpDown_type0_value.Value.HasValue)
                {
                    return;
                }
                decimal myValue = decimalUpDown_type0_value.Value.Value;
                // Add mode keys the new row by the current time to the millisecond, which becomes
                // its INI section name. "[VAL]" in the resource text is replaced by the value, so
                // a value of 5 puts 5 into the content.
                if (string.IsNullOrEmpty(m_addTime))
                {
                    MonitorData monitorData = new MonitorData(this)
                    {
                        AddTime = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff"),
                        Type = m_type,
                        Title = Func.GetResource("SystemMonitorSettingWindow.Type.0", ""),
                        Content = Func.GetResource("SystemMonitorSettingWindow.Type.0.Content", "").Replace("[VAL]", myValue.ToString()),
                        Value = myValue
                    };
                    monitorDatas.Add(monitorData);
                }
                else
                {
                    // Edit mode finds the row by its add time; if that row has been deleted in the
                    // meantime, nothing changes.
                    MonitorData monitorData = monitorDatas.FirstOrDefault(x => x.AddTime == m_addTime);
                    if (monitorData != null)
                    {
                        monitorData.Value = myValue;
                        monitorData.Content = Func.GetResource("SystemMonitorSettingWindow.Type.0.Content", "").Replace("[VAL]", myValue.ToString());
                    }
                }
            }
            // The panel closes through the cancel handler before saving; the handler uses m_type
            // to choose which panel to hide.
            btn_no_Click(btn_no, null);
            SaveSettings();
        }

        private void btn_no_Click(object sender, RoutedEventArgs e)
        {
            // Only the type 0 panel is hidden here, but the grid is always enabled again.
            if (m_type == 0)
            {
                border_add_type0.Visibility = Visibility.Collapsed;
            }
            grid.IsEnabled = true;
        }

        private void comboBox_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            m_type = comboBox_type.SelectedIndex;
        }

        private void btn_edit_Click(object sender, RoutedEventArgs e)
        {
            MonitorData monitorData = ((sender as Button).Tag) as MonitorData;
            // Taking the row's type and add time makes OK update this row instead of adding a new
            // one.
            m_type = monitorData.Type;
            m_addTime = monitorData.AddTime;
            if (m_type==0)
            {
                border_add_type0.Visibility = Visibility.Visible;
                decimalUpDown_type0_value.Value = monitorData.Value;
            }
            grid.IsEnabled = false;
        }

        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            MonitorData monitorData = ((sender as Button).Tag) as MonitorData;
            // The row leaves the grid, and its section in the file is overwritten; no update
            // message is sent after a delete.
            monitorDatas.Remove(monitorData);
            if (System.IO.File.Exists(file))
            {
                TCoreAPI.Util.WriteString(monitorData.AddTime, null, null, file, "utf-8");
            }
        }

        /// <summary>
        /// While this flag is set, SaveSettings writes as usual but sends no update message.
        /// </summary>
        bool bLoading = false;

        public void LoadSettings()
        {
            bLoading = true;
            monitorDatas.Clear();
            if (System.IO.File.Exists(file))
            {
                string[] sections = TCoreAPI.Util.ReadSections(file);
                if (sections != null)
                {
                    List<string> AddTime = new List<string>(sections);
                    // Section names use the fixed-width add-time format, so sorting them as
                    // strings orders rows from oldest to newest.
                    AddTime.Sort();
                    foreach (var item in AddTime)
                    {

                        string strType = Util.ReadString(item, "Type", "0", file, "utf-8");
                        int type = 0;
                        // If parsing fails, TryParse leaves 0, so a missing or bad type loads as
                        // type 0.
                        int.TryParse(strType, out type);

                        // Only "1" enables a row; a missing key reads as "0".
                        bool Enable = Util.ReadString(item, "Enable", "0", file, "utf-8") == "1" ? true : false;

                        string strValue = Util.ReadString(item, "Value", "0", file, "utf-8");
                        decimal Value = 0;
                        // A missing or bad value loads as 0.
                        decimal.TryParse(strValue, out Value);

                        // The initializer sets Enable, whose setter calls SaveSettings with this
                        // add time. The row is not in the collection yet, so nothing is written,
                        // and bLoading stops the message.
                        MonitorData monitorData = new MonitorData(this)
                        {
                            AddTime = item,
                            Type = type,
                            Enable = Enable,
                            Value = Value
                        };



                        // Only type 0 rows get a title and content; rows of other types load with
                        // null text.
                        if (type == 0)
                        {
                            monitorData.Title = Func.GetResource("SystemMonitorSettingWindow.Type.0", "");
                            monitorData.Content = Func.GetResource("SystemMonitorSettingWindow.Type.0.Content", "").Replace("[VAL]", Value.ToString());
                        }

                        monitorDatas.Add(monitorData);
                    }
                }
            }
            bLoading = false;
        }

        /// <summary>
        /// With no add time, every row's Type, Enable and Value are written and the message carries
        /// -1. With an add time, only that row's Enable is written and the message carries its
        /// type.
        /// </summary>
        public void SaveSettings(string AddTime = null)
        {
            int SettingType = -1;
            if (string.IsNullOrEmpty(AddTime))
            {
                foreach (var item in monitorDatas)
                {
                    TCoreAPI.Util.WriteString(item.AddTime, "Type", item.Type.ToString(), file, "utf-8");
                    TCoreAPI.Util.WriteString(item.AddTime, "Enable", item.Enable ? "1" : "0", file, "utf-8");
                    TCoreAPI.Util.WriteString(item.AddTime, "Value", item.Value.ToString(), file, "utf-8");
                }
            }
            else
            {
                MonitorData monitorData = monitorDatas.FirstOrDefault(x => x.AddTime == AddTime);
                if (monitorData != null)
                {
                    SettingType = monitorData.Type;
                    TCoreAPI.Util.WriteString(AddTime, "Enable", monitorData.Enable ? "1" : "0", file, "utf-8");
                }
            }

            if (!bLoading)
            {
                Func.SendMessage(this, MessageType.FormAndForm, SettingType, "SystemMonitorSettingUpdate");
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadSettings();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Hide();
            }
        }
    }

    public class MonitorData : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Link back to the window, used by the Enable setter to save the change.
        /// </summary>
        SystemMonitorSettingWindow win;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }
        public String RowTitle { get; set; } = string.Empty;

        public MonitorData(SystemMonitorSettingWindow _win)
        {
            win = _win;
            // By default dataobj refers to the row itself.
            _dataobj = this;
        }
        object _dataobj = null;
        public Object dataobj
        {
            get { return _dataobj; }
            set { _dataobj = value; }
        }
        string _AddTime = null;
        public string AddTime { get { return _AddTime; } set { _AddTime = value; Notify("AddTime"); } }
        bool _Enable = false;
        /// <summary>
        /// Each change to Enable saves this row at once through the window passed to the
        /// constructor.
        /// </summary>
        public bool Enable { get { return _Enable; } set { _Enable = value; Notify("Enable"); win.SaveSettings(AddTime); } }
        string _Title = null;
        public string Title { get { return _Title; } set { _Title = value; Notify("Title"); } }
        string _Content = null;
        public string Content { get { return _Content; } set { _Content = value; Notify("Content"); } }
        int _Type = 0;
        public int Type { get { return _Type; } set { _Type = value; Notify("Type"); } }
        decimal _Value = 0;
        /// <summary>
        /// Setting Value does not refresh Content; callers set Content themselves, as btn_ok_Click
        /// does.
        /// </summary>
        public decimal Value { get { return _Value; } set { _Value = value; Notify("Value"); } }
    }
}
