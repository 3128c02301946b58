/*
 * A WPF window for editing a grid of report-monitor rules, each made of an account mask, a symbol,
 * an index, a condition, a value and alert settings. Each rule is kept in an INI file as one
 * section named by its creation timestamp, and is sent to the trade API as a compact JSON
 * "ReportMonitor" command through SetTradeCustom. ReadINI rebuilds the bound rows, and
 * Window_Loaded builds the shared exchange and account choice lists once. Edits pass through Save,
 * which checks for duplicates and queues the row; a 500 ms timer then writes it and sends it.
 * Turning rows off or deleting them sends Enable "0" and may publish App_DeleteReportMonitor.
 * RestoreSettingToTCore replays the whole file on a background task.
 */
using CefSharp;
using I4Framework;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;

namespace APPManager.SystemManager
{
    /// <summary>
    /// ReportMonitorSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ReportMonitorSettingWindow : Window
    {
        /// <summary>
        /// Set by the constructor to the most recently built window; being static, it is reachable
        /// without an instance.
        /// </summary>
        public static ReportMonitorSettingWindow self = null;
        /// <summary>
        /// Single store for every rule section and for the RepeatOrder section; ReadINI,
        /// SaveSetting, RestoreSettingToTCore and btn_delete_Click all address it.
        /// </summary>
        public static string ini_file = Prop.AppRootPath + "ReportMonitorSetting.ini";
        /// <summary>
        /// Filled by the top level of GetSymbolClassification, keyed by exchange tag, holding that
        /// exchange's '|'-separated classification entries; being static, entries outlive the
        /// window, and a repeated tag overwrites its entry.
        /// </summary>
        public static Dictionary<string, List<string>> dict_class = new Dictionary<string, List<string>>();
        /// <summary>
        /// Exchange choices appended by GetSymbolClassification in the call order OPT, FUT, STK;
        /// rows never hold these items themselves but receive new ComboBoxItem copies of Content
        /// and Tag.
        /// </summary>
        public static List<ComboBoxItem> list_exchange = new List<ComboBoxItem>();
        /// <summary>
        /// Maps "exchangeTag,firstField" to the second field of each classification entry gathered
        /// at the top level of GetSymbolClassification; a repeated key keeps the last value
        /// written.
        /// </summary>
        public static Dictionary<string, string> dict_product = new Dictionary<string, string>();
        private System.Threading.Timer timer;
        /// <summary>
        /// Rows bound to dataGrid; every change renumbers their ID through
        /// SettingDatas_CollectionChanged.
        /// </summary>
        ObservableCollection<ReportMonitorSettingData> settingDatas = new ObservableCollection<ReportMonitorSettingData>();
        /// <summary>
        /// Rows waiting for the debounced write; filled by AddSaveQueue on the caller's thread and
        /// drained by SaveSetting on a timer thread.
        /// </summary>
        private ConcurrentQueue<ReportMonitorSettingData> saveQueue = new ConcurrentQueue<ReportMonitorSettingData>();
        /// <summary>
        /// One-shot timer created lazily by AddSaveQueue, pushed back to 500 ms on every call, and
        /// disposed and nulled by SaveSetting before it drains the queue.
        /// </summary>
        public System.Threading.Timer saveTimer;
        /// <summary>
        /// Duplicate dialog reused by btn_duplicate_Click while it is still loaded.
        /// </summary>
        private DuplicateReportMonitorSettingWindow win;
        /// <summary>
        /// Makes the list-building part of Window_Loaded run once per window instance, while Reload
        /// runs on every load.
        /// </summary>
        private bool bFirstLoaded = true;

        /// <summary>
        /// Used as the section name in the user setting file for the "do not show again" flag of
        /// the invalid-row dialog.
        /// </summary>
        private const string DisableErrorMsg = "AppManager";
        /// <summary>
        /// An account is listed by GetAccountList only if its type string contains at least one of
        /// these letters.
        /// </summary>
        private List<string> accountTypes = new List<string>() { "S", "F", "O" };
        /// <summary>
        /// Master list of account choices rebuilt and sorted by GetAccountList; rows get copies of
        /// it.
        /// </summary>
        private List<ComboBoxItem> list_account = new List<ComboBoxItem>();
        /// <summary>
        /// Subscribes the renumbering handler before any row exists, takes the icon from the main
        /// window or falls back to the app logo, applies the dark style when selected, binds the
        /// grid and registers for account-list updates.
        /// </summary>
        public ReportMonitorSettingWindow()
        {
            this.InitializeComponent();
            self = this;
            // Subscribed before ReadINI can add rows, so loaded rows get their IDs as they are
            // added.
            this.settingDatas.CollectionChanged += SettingDatas_CollectionChanged;

            if (Prop.MainWindow != null)
            {
                this.Icon = Prop.MainWindow.Icon;
            }
            // Reached when there is no main window or it has no icon.
            if (Icon == null)
            {
                var uri = new Uri(Prop.AppDictionariesAPath + "Images\\AppLogo.ico", UriKind.RelativeOrAbsolute);
                this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(uri);
            }

            // Wires the close button and title bar from the template; a part that GetTemplateChild
            // cannot find is skipped without error.
            this.OnApplyTemplate();
            this.Closing += ReportMonitorSettingWindow_Closing;
            // The dark theme swaps both the window style and the close button style of the
            // settings panel.
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as System.Windows.Style;
                this.btn_setting_close.Style = this.FindResource("CloseButtonStyle_White") as Style;
            }

            this.dataGrid.ItemsSource = this.settingDatas;

            // Messages of group "UpdateAccountList" arrive in OnFrameworkMessageEx, which rebuilds
            // the account lists.
            Func.RegisterMessage(this, "UpdateAccountList");
        }

        /// <summary>
        /// Sets each row's ID to its 1-based position after any add, remove or clear; for example,
        /// removing the second of three rows turns the third row's ID from 3 into 2. IndexOf runs
        /// once per row, so the cost grows with the square of the row count.
        /// </summary>
        private void SettingDatas_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            lock (settingDatas)
            {
                foreach (var item in settingDatas.ToList())
                {
                    item.ID = settingDatas.IndexOf(item) + 1;
                }
            }
        }

        /// <summary>
        /// Acts only on the "UpdateAccountList" group; MsgType and MsgData are not read.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == "UpdateAccountList")
            {
                this.GetAccountList();
            }
        }

        /// <summary>
        /// Cancelling the close and hiding instead keeps this instance, its rows and self usable
        /// for the next show.
        /// </summary>
        private void ReportMonitorSettingWindow_Closing(object sender, CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }

        /// <summary>
        /// Attaches the close and drag handlers to the named template parts; a part that is absent
        /// is left unwired.
        /// </summary>
        public override void OnApplyTemplate()
        {
            var close = this.GetTemplateChild("PART_Close") as Button;

            if (close != null)
            {
                close.Click += this.btn_close_Click;
            }

            var bdr_title = this.GetTemplateChild("PART_TITLEBAR") as Border;

            if (bdr_title != null)
            {
                bdr_title.MouseLeftButtonDown += this.bdr_MouseLeftButtonDown;
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// Any exception from DragMove is logged with its stack trace and not rethrown.
        /// </summary>
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception er)
            {
                Func.SystemLogger(Define.LogStatus.STATUS_ERROR, this, er.Message + Environment.NewLine + er.StackTrace);
            }
        }

        /// <summary>
        /// Escape only hides the window, like the close button; rows and pending saves are kept.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Hide();
            }
        }

        /// <summary>
        /// Rereads only the INI; the row collection is cleared first, so rows never saved are
        /// dropped, and the exchange and account lists are not rebuilt here.
        /// </summary>
        public void Reload() 
        {
            this.ReadINI();
        }

        /// <summary>
        /// Runs on a thread-pool task and reads the INI directly rather than the grid. For each
        /// timestamp-named section it sends a ReportMonitor command keyed by that section, then
        /// sends one RepeatOrder command to "ALL". If TradeAdvAPI is null it logs and returns
        /// before sending anything, RepeatOrder included.
        /// </summary>
        public void RestoreSettingToTCore()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    if (MainContent.TradeAdvAPI == null)
                    {
                        Func.SystemLogger(Define.LogStatus.STATUS_DEBUG, this, "[RestoreSettingToTCore] TradeAdvAPI is null");
                        return;
                    }

                    // Defaults for RepeatOrder when the file or the RepeatOrder section is
                    // missing.
                    string second = "10";
                    string count = "5";
                    if (File.Exists(ini_file))
                    {
                        string[] sections = Util.ReadSections(ini_file);
                        if (sections != null)
                        {
                            foreach (string section in sections)
                            {
                                // The RepeatOrder section supplies Second and Count only and is
                                // never treated as a rule.
                                if (section == "RepeatOrder")
                                {
                                    second = Util.ReadString("RepeatOrder", "Second", "10", ini_file, "utf-8", 1024);
                                    count = Util.ReadString("RepeatOrder", "Count", "5", ini_file, "utf-8", 1024);
                                    continue;
                                }
                                // Only section names that parse exactly in the
                                // "yyyyMMdd_HH:mm:ss.fff" format count as rules; the same format
                                // is used by SaveSetting to name sections, so written rows
                                // round-trip.
                                if (DateTime.TryParseExact(section, "yyyyMMdd_HH:mm:ss.fff", null, System.Globalization.DateTimeStyles.None, out DateTime dtSectionKey))
                                {
                                    string enable = Util.ReadString(section, "Enable", "", ini_file, "utf-8", 1024);
                                    string alertType = Util.ReadString(section, "AlertType", "", ini_file, "utf-8", 1024);
                                    string alertSound = Util.ReadString(section, "AlertSound", "", ini_file, "utf-8", 1024);
                                    string accMask = Util.ReadString(section, "AccMask", "", ini_file, "utf-8", 1024);
                                    string exchange = Util.ReadString(section, "Exchange", "", ini_file, "utf-8", 1024);
                                    string product = Util.ReadString(section, "Product", "", ini_file, "utf-8", 1024);
                                    string symbol = Util.ReadString(section, "Symbol", "", ini_file, "utf-8", 1024);
                                    string index = Util.ReadString(section, "Index", "", ini_file, "utf-8", 1024);
                                    string condition = Util.ReadString(section, "Condition", "", ini_file, "utf-8", 1024);
                                    string value = Util.ReadString(section, "Value", "", ini_file, "utf-8", 1024);

                                    JObject cmdObj = new JObject();
                                    cmdObj["Command"] = "ReportMonitor";
                                    cmdObj["ID"] = section;
                                    cmdObj["Enable"] = enable;
                                    cmdObj["AlertType"] = alertType;
                                    cmdObj["AlertSound"] = alertSound;
                                    cmdObj["AccMask"] = accMask;
                                    cmdObj["Symbol"] = symbol;
                                    cmdObj["Index"] = index;
                                    cmdObj["Condition"] = condition;
                                    // For index "5" a numeric value is divided by 100 before
                                    // sending, e.g. a stored 150 becomes "1.5"; a non-numeric
                                    // value is sent unchanged.
                                    if (index == "5")
                                    {
                                        decimal decValue;
                                        if (decimal.TryParse(value, out decValue))
                                            cmdObj["Value"] = (decValue / 100).ToString();
                                        else
                                            cmdObj["Value"] = value;
                                    }
                                    else
                                    {
                                        cmdObj["Value"] = value;
                                    }
                                    string cmd = cmdObj.ToString(Newtonsoft.Json.Formatting.None);
                                    string sKey = section;

                                    // The account mask is the first argument and the section name
                                    // the key, so each rule is addressed by its timestamp.
                                    MainContent.TradeAdvAPI.SetTradeCustom(accMask, sKey, cmd);
                                    Func.SystemLogger(Define.LogStatus.STATUS_DEBUG, this, "[RestoreSettingToTCore] SetTradeCustom " + accMask + " " + sKey + " " + cmd);
                                }
                            }
                        }
                    }


                    // Sent even when the file does not exist, in which case it carries the
                    // defaults 10 and 5.
                    JObject cmdObj2 = new JObject();
                    cmdObj2["Command"] = "RepeatOrder";
                    cmdObj2["Second"] = second;
                    cmdObj2["Count"] = count;
                    string cmd2 = cmdObj2.ToString(Newtonsoft.Json.Formatting.None);
                    MainContent.TradeAdvAPI.SetTradeCustom("ALL", "", cmd2);
                    Func.SystemLogger(Define.LogStatus.STATUS_DEBUG, this, "[RestoreSettingToTCore] SetTradeCustom " + cmd2);
                }
                catch (Exception ex)
                {
                    Logger.Exception(this, ex);
                }
            });
        }

        /// <summary>
        /// Debounce: the row is queued once, and every call restarts a 500 ms one-shot countdown
        /// with period 0, so a burst of edits ends in a single SaveSetting run 500 ms after the
        /// last call. A row already waiting, by default equality, is not queued again.
        /// </summary>
        private void AddSaveQueue(ReportMonitorSettingData data)
        {
            try
            {
                if (!this.saveQueue.Contains(data))
                    this.saveQueue.Enqueue(data);

                if (this.saveTimer == null)
                {
                    // A timer made from a callback alone does not start until Change sets its due
                    // time.
                    this.saveTimer = new System.Threading.Timer(this.SaveSetting);
                    this.saveTimer.Change(500, 0);
                }
                else
                {
                    this.saveTimer.Change(500, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.STATUS_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on a timer thread. It disposes the timer so the next AddSaveQueue starts a fresh
        /// one, then drains the queue, so rows queued during the drain are also written. Each
        /// complete row gets ten keys under its timestamp section and is then sent by SetToTCore.
        /// Rows without AccMask or Symbol are dequeued and dropped.
        /// </summary>
        private void SaveSetting(Object state)
        {
            try
            {
                if (this.saveQueue.Count == 0)
                    return;

                if (this.saveTimer != null)
                {
                    this.saveTimer.Dispose();
                    this.saveTimer = null;
                }

                while (this.saveQueue.Count > 0)
                {
                    if (this.saveQueue.TryDequeue(out ReportMonitorSettingData item))
                    {
                        if (!string.IsNullOrEmpty(item.AccMask) && !string.IsNullOrEmpty(item.Symbol))
                        {
                            // The section name comes from AddTime, so saving the same row again
                            // overwrites its own section, and ReadINI turns the name back into
                            // AddTime.
                            string key = item.AddTime.ToString("yyyyMMdd_HH:mm:ss.fff");
                            Util.WriteString(key, "Enable", item.Enable ? "1" : "0", ini_file, "utf-8");
                            Util.WriteString(key, "AlertType", item.AlertType.ToString(), ini_file, "utf-8");
                            Util.WriteString(key, "AlertSound", item.AlertSound ? "1" : "0", ini_file, "utf-8");
                            Util.WriteString(key, "AccMask", item.AccMask, ini_file, "utf-8");
                            Util.WriteString(key, "Exchange", item.Exchange, ini_file, "utf-8");
                            Util.WriteString(key, "Product", item.Product, ini_file, "utf-8");
                            Util.WriteString(key, "Symbol", item.Symbol, ini_file, "utf-8");
                            Util.WriteString(key, "Index", item.Index.ToString(), ini_file, "utf-8");
                            Util.WriteString(key, "Condition", item.Condition.ToString(), ini_file, "utf-8");
                            // Value is stored unscaled; the divide-by-100 for index 5 happens only
                            // when commands are built.
                            Util.WriteString(key, "Value", item.Value.ToString(), ini_file, "utf-8");
                            SetToTCore(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.STATUS_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clears the rows and adds one row per timestamp-named section, with AddTime parsed from
        /// the name. A missing or non-numeric AlertType, Index, Condition or Value makes Parse
        /// throw. The catch then logs it and stops reading the remaining sections, and the row
        /// already added keeps only the values set before the failure.
        /// </summary>
        private void ReadINI()
        {
            try
            {
                this.settingDatas.Clear();
                if (File.Exists(ini_file))
                {
                    string[] sections = Util.ReadSections(ini_file);
                    if (sections != null)
                    {
                        foreach (string section in sections)
                        {
                            if (DateTime.TryParseExact(section, "yyyyMMdd_HH:mm:ss.fff", null, System.Globalization.DateTimeStyles.None, out DateTime dtSectionKey))
                            {
                                ReportMonitorSettingData data = new ReportMonitorSettingData();
                                // IsInit stays true here; only the first-load pass of
                                // Window_Loaded and btn_add_Click set it false.
                                data.IsInit = true;
                                data.AddTime = dtSectionKey;
                                string enable = Util.ReadString(section, "Enable", "", ini_file, "utf-8", 1024);
                                string alertType = Util.ReadString(section, "AlertType", "", ini_file, "utf-8", 1024);
                                string alertSound = Util.ReadString(section, "AlertSound", "", ini_file, "utf-8", 1024);
                                string accMask = Util.ReadString(section, "AccMask", "", ini_file, "utf-8", 1024);
                                string exchange = Util.ReadString(section, "Exchange", "", ini_file, "utf-8", 1024);
                                string product = Util.ReadString(section, "Product", "", ini_file, "utf-8", 1024);
                                string symbol = Util.ReadString(section, "Symbol", "", ini_file, "utf-8", 1024);
                                string index = Util.ReadString(section, "Index", "", ini_file, "utf-8", 1024);
                                string condition = Util.ReadString(section, "Condition", "", ini_file, "utf-8", 1024);
                                string value = Util.ReadString(section, "Value", "", ini_file, "utf-8", 1024);
                                // The row joins the collection before its fields are assigned, so
                                // it gets its ID first and the property setters run on a row that
                                // is already bound.
                                this.settingDatas.Add(data);
                                data.Enable = enable == "1";
                                data.AlertType = int.Parse(alertType);
                                data.AlertSound = alertSound == "1";
                                data.AccMask = accMask;
                                data.Exchange = exchange;
                                data.Product = product;
                                data.Symbol = symbol;
                                data.Index = int.Parse(index);
                                data.Condition = int.Parse(condition);
                                data.Value = decimal.Parse(value);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Builds the same JSON as RestoreSettingToTCore, but from the in-memory row, with Enable
        /// and AlertSound as "1"/"0" and AddTime as both ID and key. Rows without AccMask or Symbol
        /// are skipped. Called from SaveSetting on the timer thread.
        /// </summary>
        private void SetToTCore(ReportMonitorSettingData data)
        {
            try
            {
                if (string.IsNullOrEmpty(data.AccMask))
                    return;
                if (string.IsNullOrEmpty(data.Symbol))
                    return;

                string key = data.AddTime.ToString("yyyyMMdd_HH:mm:ss.fff");
                JObject cmdObj = new JObject();
                cmdObj["Command"] = "ReportMonitor";
                cmdObj["ID"] = key;
                cmdObj["Enable"] = (data.Enable) ? "1" : "0";
                cmdObj["AlertType"] = data.AlertType.ToString();
                cmdObj["AlertSound"] = (data.AlertSound) ? "1" : "0";
                cmdObj["AccMask"] = data.AccMask;
                cmdObj["Symbol"] = data.Symbol;
                cmdObj["Index"] = data.Index.ToString();
                cmdObj["Condition"] = data.Condition.ToString();
                // Index 5 sends a hundredth of the stored value, e.g. 25 becomes "0.25".
                if (data.Index == 5)
                    cmdObj["Value"] = (data.Value / 100).ToString();
                else
                    cmdObj["Value"] = data.Value.ToString();
                string cmd = cmdObj.ToString(Newtonsoft.Json.Formatting.None);
                string sKey = data.AddTime.ToString("yyyyMMdd_HH:mm:ss.fff");

                MainContent.TradeAdvAPI.SetTradeCustom(data.AccMask, sKey, cmd);
                Func.SystemLogger(Define.LogStatus.STATUS_DEBUG, this, "[SetToTCore] SetTradeCustom " + data.AccMask + " " + sKey + " " + cmd);
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Post returns at once; the body runs later through MainContent.sync. Reload runs on every
        /// load. The first load also builds the exchange and account lists, gives each loaded row
        /// copies of the exchanges and selects its stored exchange and product.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MainContent.sync.Post(_ =>
            {
                try
                {
                    this.Reload();
                    if (this.bFirstLoaded)
                    {
                        this.bFirstLoaded = false;
                        // The call order fixes the order of list_exchange: option exchanges first,
                        // then futures, then stocks.
                        this.GetSymbolClassification("OPT");
                        this.GetSymbolClassification("FUT");
                        this.GetSymbolClassification("STK");
                        this.GetAccountList();

                        foreach (var item in settingDatas)
                        {
                            item.ExchangeList.Clear();
                            item.ProductList.Clear();
                            // -1 means no exchange is selected until a tag matches the stored
                            // Exchange.
                            item.ExchangeIndex = -1;

                            foreach (var ex in list_exchange)
                            {
                                ComboBoxItem cbi = new ComboBoxItem();
                                cbi.Content = ex.Content;
                                cbi.Tag = ex.Tag;

                                string itemTag = cbi.Tag.ToString();
                                item.ExchangeList.Add(cbi);
                                // The index of the matching copy is kept, e.g. a match on the
                                // third item gives ExchangeIndex 2; a later equal tag would
                                // replace it.
                                if (!string.IsNullOrEmpty(item.Exchange) && itemTag == item.Exchange)
                                {
                                    item.ExchangeIndex = item.ExchangeList.Count - 1;
                                }
                            }

                            // Product is reread from the INI by section name instead of taken from
                            // item.Product. ProductIndex becomes the position of the first equal
                            // entry in ProductList; if nothing matches, it is left unchanged.
                            string setProduct = Util.ReadString(item.AddTime.ToString("yyyyMMdd_HH:mm:ss.fff"), "Product", "", ini_file, "utf-8", 1024);
                            foreach (string str in item.ProductList)
                            {
                                if (str == setProduct)
                                {
                                    item.ProductIndex = item.ProductList.IndexOf(str);
                                    break;
                                }
                            }

                            // Marks the row as set up once its choice lists and indexes are in
                            // place.
                            item.IsInit = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception(this, ex);
                }
            }, null);
        }

        /// <summary>
        /// Refuses to add a row while any row in the grid is incomplete, and names the first such
        /// row unless the notice is suppressed. Otherwise it adds an empty row with copies of the
        /// exchanges and the current accounts and no selection.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 因為DataGrid的新增無法指定新增的位置,所以這邊採取直接檢查是不是有設定資料是否有nag
                int nagRow = -1;
                ReportMonitorSettingData sd;
                // Items are checked in grid order, so the reported row number matches what the
                // user sees.
                foreach (ReportMonitorSettingData data in dataGrid.Items)
                {
                    bool isNagData = false;

                    //檢查每個設定欄位有沒有任一個是沒有資料的
                    if (string.IsNullOrEmpty(data.AccMask) || string.IsNullOrEmpty(data.Symbol) ||
                        data.AccountIndex < 0 || data.ExchangeIndex < 0 || data.ProductIndex < 0)
                    {
                        isNagData = true;
                    }

                    //有任一個沒有填寫,就算nag data
                    if (isNagData)
                    {
                        nagRow = dataGrid.Items.IndexOf(data);
                        break;
                    }
                }

                // The dialog counts from 1, so nagRow 2 is reported as row 3.
                if (nagRow >= 0)
                {
                    //顯示提醒視窗(不再提醒)
                    string noticeSetting = Util.ReadString(DisableErrorMsg, "DisableReportMonitorSettingErrorMsg", "", MainContent.user_setting_file, "utf-8", 1024);
                    if (noticeSetting != "1")
                    {
                        DialogWindow win = new DialogWindow(false);
                        win.txtBlock1.Text = ((string)Func.GetResource("ReportMonitorSetting.SettingError", "检测到第 [N] 行是无效设置，请先修改后，再继续。")).Replace("[N]", (nagRow + 1).ToString());
                        win.Owner = Window.GetWindow(this);
                        win.btn_no.Visibility = Visibility.Hidden;
                        win.checkBox.Content = ((string)Func.GetResource("ReportMonitorSetting.DoNotShowAgain", "不再提醒")).ToString();
                        win.checkBox.Visibility = Visibility.Visible;
                        win.checkBox.HorizontalAlignment = HorizontalAlignment.Center;
                        win.ShowDialog();
                        // Ticking the checkbox writes "1" to the same key that the settings panel
                        // toggles.
                        if (win.checkBox.IsChecked == true)
                            Util.WriteString(DisableErrorMsg, "DisableReportMonitorSettingErrorMsg", "1", MainContent.user_setting_file, "utf-8");
                    }
                    return;
                }

                //如果都沒有defective data才新增data
                sd = new ReportMonitorSettingData();
                // The row is added first, so CollectionChanged gives it its ID before its lists
                // are filled.
                this.settingDatas.Add(sd);
                sd.ExchangeList.Clear();
                sd.ExchangeIndex = -1;
                foreach (var ex in list_exchange)
                {
                    ComboBoxItem cbi = new ComboBoxItem();
                    cbi.Content = ex.Content;
                    cbi.Tag = ex.Tag;
                    sd.ExchangeList.Add(cbi);
                }
                sd.AccountList.Clear();
                sd.AccountIndex = -1;
                foreach (var ac in this.list_account)
                {
                    sd.AccountList.Add(ac);
                }
                sd.IsInit = false;
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// For every checked row that is complete, sends the command with Enable "0" and then
        /// publishes App_DeleteReportMonitor if no other enabled row shares its account and symbol.
        /// Each checked row, complete or not, is then removed from the grid and its timestamp
        /// section is addressed in the INI. The account lists are rebuilt at the end.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string accMask = "";
                string symbol = "";
                // Iterating a ToList snapshot lets Remove run inside the loop without breaking the
                // enumeration.
                foreach (ReportMonitorSettingData data in this.settingDatas.ToList().Cast<ReportMonitorSettingData>())
                {
                    if (data.IsChecked)
                    {
                        string key = data.AddTime.ToString("yyyyMMdd_HH:mm:ss.fff");
                        // Checked rows without AccMask or Symbol are removed without any command
                        // or publish.
                        if (!string.IsNullOrEmpty(data.AccMask) && !string.IsNullOrEmpty(data.Symbol))
                        {
                            accMask = data.AccMask;
                            symbol = data.Symbol;
                            JObject cmdObj = new JObject();
                            cmdObj["Command"] = "ReportMonitor";
                            cmdObj["ID"] = key;
                            cmdObj["Enable"] = "0";
                            cmdObj["AlertType"] = data.AlertType.ToString();
                            cmdObj["AlertSound"] = (data.AlertSound) ? "1" : "0";
                            cmdObj["AccMask"] = data.AccMask;
                            cmdObj["Symbol"] = data.Symbol;
                            cmdObj["Index"] = data.Index.ToString();
                            cmdObj["Condition"] = data.Condition.ToString();
                            if (data.Index == 5)
                                cmdObj["Value"] = (data.Value / 100).ToString();
                            else
                                cmdObj["Value"] = data.Value.ToString();
                            string cmd = cmdObj.ToString(Newtonsoft.Json.Formatting.None);
                            string sKey = key;

                            MainContent.TradeAdvAPI.SetTradeCustom(data.AccMask, sKey, cmd);
                            Func.SystemLogger(Define.LogStatus.STATUS_DEBUG, this, "[btn_delete_Click] SetTradeCustom " + data.AccMask + " " + sKey + " " + cmd);

                            // 檢查
                            CheckIfAccSymbolExist(accMask, symbol, data, "btn_delete_Click");
                        }

                        this.settingDatas.Remove(data);
                        Util.WriteString(key, null, null, ini_file, "utf-8");
                    }
                }
                // Rebuilds every remaining row's account list and reselects the stored account
                // masks.
                GetAccountList();
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Recursive walk over the quote API's '|'-separated "first,second" entries. The top level
        /// (param2 empty) adds one exchange item per entry, recurses one level down and records the
        /// result in dict_class and dict_product. The middle level returns "second,x" pairs joined
        /// by '|'. The deepest level returns a code string. API exceptions inside the loop are
        /// swallowed and the partial str is returned.
        /// </summary>
        private string GetSymbolClassification(string param1, string param2 = "", string param3 = "", string param4 = "", string param5 = "")
        {
            // This call is outside the try, so an exception here reaches the caller, such as the
            // catch in Window_Loaded.
            string result = MainContent.QuoteAPI.GetSymbolClassifications(param1, param2, param3, param4, param5);
            string str = "";

            try
            {
                if (!string.IsNullOrEmpty(result))
                {
                    string[] tmp = result.Split('|');

                    for (int i = 0; i < tmp.Length; i++)
                    {
                        string param2_ = tmp[i].Split(',')[0];
                        // These entries are skipped at every level and for every product group.
                        if (param2_ == "FutIndex00" || param2_.StartsWith("HOT")) //CDEX CML FutIndex00 特殊代號
                        {
                            continue;
                        }
                        // At the stock middle level, only entries whose first field contains
                        // "Underlying" are kept.
                        if (param2 != "" && param3 == "" && param1 == "STK" && !param2_.Contains("Underlying"))
                        {
                            continue;
                        }
                        string param3_ = tmp[i].Split(',')[1];
                        // A non-empty resource "Exchange.ShortName.<first field>" replaces the
                        // second field as the display text.
                        if (Func.GetResource("Exchange.ShortName." + param2_, "").ToString() != "")
                        {
                            param3_ = Func.GetResource("Exchange.ShortName." + param2_, "").ToString();
                        }

                        if (param1 == "FUT")
                        {
                            if (param2 == "")
                            {
                                string gets = GetSymbolClassification(param1, param2_, "", "", "");
                                string[] classifications = gets.Split('|');

                                ComboBoxItem cbi = new ComboBoxItem();
                                cbi.Tag = param2_;
                                // Futures join tag and text with a full-width space, options with
                                // an ordinary space, and stocks show the text alone.
                                cbi.Content = param2_ + "　" + param3_;
                                list_exchange.Add(cbi);
                                // The middle-level result becomes this exchange's classification
                                // list, each entry split on ',' to fill dict_product; entries with
                                // fewer than two fields are skipped there.
                                dict_class[param2_] = classifications.ToList();
                                foreach (string classification in classifications)
                                {
                                    string[] classification_tag_desc = classification.Split(',');
                                    if (classification_tag_desc.Length < 2)
                                        continue;
                                    dict_product[param2_ + "," + classification_tag_desc[0]] = classification_tag_desc[1];
                                }
                            }
                            else if (param3 == "")
                            {
                                // For each product at the futures middle level, the deepest result
                                // is appended as "second,code", with '|' between products.
                                string gets = GetSymbolClassification(param1, param2, param2_, "", "");
                                if (str.Length > 0)
                                    str += "|";
                                str += param3_ + "," + gets;
                            }
                            else
                            {
                                // The deepest level returns on the first entry with its first four
                                // '.'-separated parts, e.g. "A.B.C.D.E,x" gives "A.B.C.D"; fewer
                                // than four parts throws, and the empty catch makes the result "".
                                string[] code = tmp[0].Split('.');
                                return code[0] + "." + code[1] + "." + code[2] + "." + code[3];
                            }
                        }
                        else if (param1 == "OPT")
                        {
                            if (param2 == "")
                            {
                                string gets = GetSymbolClassification(param1, param2_, "", "", "");
                                string[] classifications = gets.Split('|');

                                ComboBoxItem cbi = new ComboBoxItem();
                                cbi.Tag = param2_;
                                cbi.Content = param2_ + " " + param3_;
                                list_exchange.Add(cbi);
                                dict_class[param2_] = classifications.ToList();
                                foreach (string classification in classifications)
                                {
                                    string[] classification_tag_desc = classification.Split(',');
                                    if (classification_tag_desc.Length < 2)
                                        continue;
                                    dict_product[param2_ + "," + classification_tag_desc[0]] = classification_tag_desc[1];
                                }
                            }
                            else if (param3 == "")
                            {
                                // Options query the next level directly and take the first field
                                // of its first entry as param4, then recurse one level further
                                // with "Call" as the fifth parameter.
                                string gets2 = MainContent.QuoteAPI.GetSymbolClassifications(param1, param2, param2_, "", "");
                                string[] classifications2 = gets2.Split('|');
                                string param4_ = classifications2[0].Split(',')[0];

                                string gets = GetSymbolClassification(param1, param2, param2_, param4_, "Call");
                                if (str.Length > 0)
                                    str += "|";
                                str += param3_ + "," + gets;
                            }
                            else
                            {
                                string[] code = tmp[0].Split('.');
                                return code[0] + "." + code[1] + "." + code[2] + "." + code[3];
                            }
                        }
                        // Stocks use their own three levels; param1 holds one group, so only one
                        // of the three branches runs per entry.
                        if (param1 == "STK")
                        {
                            if (param2 == "")
                            {
                                string gets = GetSymbolClassification(param1, param2_, "", "", "");
                                string[] classifications = gets.Split('|');

                                ComboBoxItem cbi = new ComboBoxItem();
                                cbi.Tag = param2_;
                                cbi.Content = param3_;
                                list_exchange.Add(cbi);
                                dict_class[param2_] = classifications.ToList();
                                foreach (string classification in classifications)
                                {
                                    string[] classification_tag_desc = classification.Split(',');
                                    if (classification_tag_desc.Length < 2)
                                        continue;
                                    dict_product[param2_ + "," + classification_tag_desc[0]] = classification_tag_desc[1];
                                }
                            }
                            else if (param3 == "")
                            {
                                // str is replaced, not appended, so with several "Underlying"
                                // entries the last one's result is kept.
                                string gets = GetSymbolClassification(param1, param2, param2_, "", "");
                                str = gets;
                            }
                            else
                            {
                                // At the deepest stock level every entry is returned with its two
                                // fields swapped, e.g. "T1,N1|T2,N2" becomes "N1,T1|N2,T2".
                                string strTmp = "";
                                string[] names = result.Split('|');
                                for (int j = 0; j < names.Length; j++)
                                {
                                    string[] nameParts = names[j].Split(',');
                                    if (strTmp.Length > 0)
                                        strTmp += "|";
                                    strTmp += nameParts[1] + "," + nameParts[0];
                                }
                                return strTmp;
                            }
                        }
                    }
                }
            }
            catch { }

            return str;
        }
        /// <summary>
        /// Clearing the selection on every change keeps the grid from holding a selected row.
        /// </summary>
        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.dataGrid.SelectedIndex = -1;
            e.Handled = true;
        }

        /// <summary>
        /// Rebuilds list_account from every broker's account strings, whose first five
        /// comma-separated fields are read as ID, login, type, suspend flag and broker group. It
        /// keeps only types containing S, F or O, collapses duplicate tags, sorts by display text,
        /// and gives each row fresh copies with its stored AccMask selected. An account string with
        /// fewer than five fields throws and stops the rebuild at that point.
        /// </summary>
        private void GetAccountList()
        {
            try
            {
                this.list_account.Clear();
                List<string> accItems = new List<string>();
                // Keys and account lists are copied with ToList before iterating.
                foreach (string BrokerID in TradeAccount.hash_trade_account.Keys.Cast<string>().ToList())
                {
                    foreach (string account in ((List<string>)TradeAccount.hash_trade_account[BrokerID]).ToList())
                    {
                        string[] acc = account.Split(',');
                        string AccountID = acc[0];
                        string LoginID = acc[1];
                        string AccountType = acc[2];
                        string Suspend = acc[3];
                        string BrokerGroup = acc[4];

                        bool hasSpecialAccounts = false;
                        foreach (string type in accountTypes)
                        {
                            if (AccountType.Contains(type))
                            {
                                hasSpecialAccounts = true;
                                break;
                            }
                        }

                        if (hasSpecialAccounts)
                        {
                            // A '/' is put after every character, the trailing one is dropped and
                            // each letter is replaced by its resource text, e.g. "SF" becomes
                            // "S/F" and then, with the default texts, "Stock/Future".
                            string accountType = Regex.Replace(AccountType, ".{1}", "$0/").Trim();
                            accountType = accountType.Substring(0, accountType.Length - 1);
                            accountType = accountType.Replace("S", ((string)Func.GetResource("SM.k118.S", "Stock")).ToString());
                            accountType = accountType.Replace("F", ((string)Func.GetResource("SM.k118.F", "Future")).ToString());
                            accountType = accountType.Replace("O", ((string)Func.GetResource("SM.k118.O", "Option")).ToString());

                            string itemTag = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerGroup) + "-" + AccountID;
                            string itemCont = "";
                            // The label for this account uses the text after the last '#' in
                            // LoginID.
                            if (AccountID.ToUpper() == "GUESTSIM")
                            {
                                itemCont = LoginID.Split('#').Last() + ") (" + accountType + ")";
                            }
                            else if (AccountID.StartsWith("1999_") || AccountID.StartsWith("1998_"))
                            {
                                itemCont = AccountID + " (" + LoginID + ") (" + accountType + ")";
                            }
                            else
                            {
                                // Shows the part after the first '-', e.g. "B-123" shows "123";
                                // with no '-', IndexOf gives -1, so the whole ID is shown.
                                itemCont = AccountID.Substring(AccountID.IndexOf("-") + 1) + " (" + LoginID + ") (" + accountType + ")";
                            }

                            // A repeated tag does not add a second item; the existing item takes
                            // the newer label.
                            if (accItems.Contains(itemTag))
                            {
                                foreach (var item in this.list_account)
                                {
                                    if (item.Tag.ToString() == itemTag)
                                    {
                                        item.Content = itemCont;
                                    }
                                }
                                continue;
                            }
                            accItems.Add(itemTag);
                            ComboBoxItem cbi = new ComboBoxItem();
                            cbi.Content = itemCont;
                            cbi.Tag = itemTag;
                            this.list_account.Add(cbi);
                        }
                    }
                }

                this.list_account = this.list_account.OrderBy(x => x.Content).ToList();

                foreach (var item in this.settingDatas)
                {
                    item.AccountList.Clear();
                    // The row gets a new collection, and DoNotify("AccountList") is raised as
                    // items are added so the binding follows the new instance.
                    item.AccountList = new ObservableCollection<ComboBoxItem>();
                    item.AccountIndex = -1;
                    foreach (var account in this.list_account)
                    {
                        ComboBoxItem cbi = new ComboBoxItem();
                        cbi.Content = account.Content;
                        cbi.Tag = account.Tag;
                        item.AccountList.Add(cbi);
                        item.DoNotify("AccountList");
                        if (!string.IsNullOrEmpty(item.AccMask) && cbi.Tag.ToString() == item.AccMask)
                        {
                            item.AccountIndex = item.AccountList.Count - 1;
                        }
                    }
                    // Keeps a stored AccMask selectable when its account is no longer listed, by
                    // adding an item whose content and tag are the mask itself.
                    if (!string.IsNullOrEmpty(item.AccMask) && item.AccountIndex == -1)
                    {
                        ComboBoxItem cbi = new ComboBoxItem();
                        cbi.Content = item.AccMask;
                        cbi.Tag = item.AccMask;
                        item.AccountList.Add(cbi);
                        item.DoNotify("AccountList");
                        item.AccountIndex = item.AccountList.Count - 1;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Returns silently unless the row has AccMask, Symbol and all three selections. Then
        /// CheckIfIndexDuplicate runs with no argument, so a duplicate anywhere in the grid, not
        /// only on this row, blocks the save, and this path shows no dialog.
        /// </summary>
        public void Save(ReportMonitorSettingData data)
        {
            try
            {
                if (string.IsNullOrEmpty(data.AccMask))
                    return;
                if (string.IsNullOrEmpty(data.Symbol))
                    return;
                if (data.AccountIndex < 0)
                    return;
                if (data.ExchangeIndex < 0)
                    return;
                if (data.ProductIndex < 0)
                    return;

                // 在存檔前先實際去檢查索引有沒有重複或是沒有填值
                if (CheckIfIndexDuplicate() == false)
                    this.AddSaveQueue(data);
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Only checked rows that are off are switched on; nothing here writes the INI or sends
        /// commands.
        /// </summary>
        private void btn_on_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (ReportMonitorSettingData data in this.settingDatas.ToList().Cast<ReportMonitorSettingData>())
                {
                    if (data.IsChecked && !data.Enable)
                    {
                        data.Enable = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Switches checked rows off. After each one it checks whether another enabled row still
        /// covers the same account and symbol, and publishes App_DeleteReportMonitor if none does.
        /// </summary>
        private void btn_off_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (ReportMonitorSettingData data in this.settingDatas.ToList().Cast<ReportMonitorSettingData>())
                {
                    if (data.IsChecked && data.Enable)
                    {
                        data.Enable = false;
                        // 在設定了enable成false後先做檢查, 如果同張單沒有其他enable=true, 就去呼叫cancel tj
                        if (data.Enable == false)
                            CheckIfAccSymbolExist(data.AccMask, data.Symbol, data, "btn_off_Click");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Pressing the combo flips AlertType between 0 and 1 without opening a choice list, and
        /// any other value is left as it is. Marking the event handled keeps the ComboBox from
        /// processing the press.
        /// </summary>
        private void comboBox_alertType_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ReportMonitorSettingData data = (sender as ComboBox).Tag as ReportMonitorSettingData;
            if (data != null)
            {
                if (data.AlertType == 0)
                    data.AlertType = 1;
                else if (data.AlertType == 1)
                    data.AlertType = 0;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Copies the header checkbox state to every row's IsChecked.
        /// </summary>
        private void checkBox_selectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (ReportMonitorSettingData data in this.settingDatas)
                data.IsChecked = this.checkBox_selectAll.IsChecked.Value;
        }

        /// <summary>
        /// Unchecking a row runs the same account-and-symbol check as turning it off, with that row
        /// excluded from the search.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            ReportMonitorSettingData data = chk.Tag as ReportMonitorSettingData;
            if (data != null)
            {
                if (chk.IsChecked == false)
                {
                    this.CheckIfAccSymbolExist(data.AccMask, data.Symbol, data, "CheckBox_Click");
                }
            }
        }

        /// <summary>
        ///  這個method是用來分辨是否為同筆單號(acc+symbol)
        ///  如果同筆單號的所有enable都是false才會發布刪除監控的通知
        /// </summary>
        /// <param name="accMask"></param>
        /// <param name="symbol"></param>
        public void CheckIfAccSymbolExist(string accMask, string symbol, ReportMonitorSettingData sourceData, string caller = "")
        {
            try
            {
                if (!string.IsNullOrEmpty(accMask) && !string.IsNullOrEmpty(symbol))
                {
                    bool accSymExist = false;

                    foreach (ReportMonitorSettingData data in this.settingDatas.ToList().Cast<ReportMonitorSettingData>())
                    {
                        if (data == sourceData)
                            continue;
                        if (data.Enable == false)
                            continue;

                        if (data.AccMask == accMask && data.Symbol == symbol)
                        {
                            accSymExist = true;
                            break;
                        }
                    }

                    if (!accSymExist)
                    {
                        Logger.Debug(this,"[CheckIfAccSymbolExist] TopicPublish App_DeleteReportMonitor "+accMask+","+symbol);
                        object sserr = null;
                        MainContent.memberAPI.TopicPublish("App_DeleteReportMonitor", 0, accMask + "," + symbol, ref sserr);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// 檢查ARR裡"Index"欄位是否有重複, 有就return true (指定sourceData時會跳提醒視窗)
        /// </summary>
        /// <returns></returns>
        public bool CheckIfIndexDuplicate(ReportMonitorSettingData sourceData = null)
        {
            bool result = false;

            if (sourceData == null)
            {
                foreach (ReportMonitorSettingData data1 in this.settingDatas.ToList().Cast<ReportMonitorSettingData>())
                {
                    if (!string.IsNullOrEmpty(data1.AccMask) && !string.IsNullOrEmpty(data1.Symbol))
                    {
                        if (!result)
                        {
                            foreach (ReportMonitorSettingData data2 in this.settingDatas.ToList().Cast<ReportMonitorSettingData>())
                            {
                                if (data1 == data2)
                                    continue;

                                if (!string.IsNullOrEmpty(data2.AccMask) && !string.IsNullOrEmpty(data2.Symbol))
                                {
                                    // Two rows duplicate each other when account mask, symbol and
                                    // index all match; condition and value are ignored.
                                    if (data1.AccMask == data2.AccMask && data1.Symbol == data2.Symbol && data1.Index == data2.Index)
                                    {
                                        result = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(sourceData.AccMask) && !string.IsNullOrEmpty(sourceData.Symbol))
                {
                    foreach (ReportMonitorSettingData data in this.settingDatas.ToList().Cast<ReportMonitorSettingData>())
                    {
                        if (sourceData == data)
                            continue;

                        if (!string.IsNullOrEmpty(data.AccMask) && !string.IsNullOrEmpty(data.Symbol))
                        {
                            if (sourceData.AccMask == data.AccMask && sourceData.Symbol == data.Symbol && sourceData.Index == data.Index)
                            {
                                result = true;
                                DialogWindow win = new DialogWindow(false);
                                win.txtBlock1.Text = ((string)Func.GetResource("ReportMonitorSetting.SettingDuplicate", "不能设定相同条件，请先修改后，再继续。")).ToString();
                                win.Owner = Window.GetWindow(this);
                                win.btn_no.Visibility = Visibility.Hidden;
                                win.checkBox.HorizontalAlignment = HorizontalAlignment.Center;
                                win.ShowDialog();
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A closed dialog is no longer loaded and cannot be shown again, so a new one is created
        /// in that case. After the modal dialog returns, every row raises a MaxValue change.
        /// </summary>
        private void btn_duplicate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.win == null || !this.win.IsLoaded)
                {
                    this.win = new DuplicateReportMonitorSettingWindow();
                    this.win.Owner = this;
                }
                this.win.ShowDialog();

                foreach (ReportMonitorSettingData data in this.settingDatas)
                {
                    data.DoNotify("MaxValue");
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Opens the settings panel with the checkbox showing the flag that btn_add_Click reads.
        /// </summary>
        private void btn_setting_Click(object sender, RoutedEventArgs e)
        {
            this.border_setting.Visibility = Visibility.Visible;
            string noticeSetting = Util.ReadString(DisableErrorMsg, "DisableReportMonitorSettingErrorMsg", "", MainContent.user_setting_file, "utf-8", 1024);
            this.checkBox_doNotShowInvaildMsg.IsChecked = (noticeSetting == "1");
        }

        private void btn_setting_close_Click(object sender, RoutedEventArgs e)
        {
            this.border_setting.Visibility = Visibility.Hidden;
        }

        private void checkBox_doNotShowInvaildMsg_Click(object sender, RoutedEventArgs e)
        {
            string setValue = this.checkBox_doNotShowInvaildMsg.IsChecked == true ? "1" : "0";
            
            // The literal equals DisableErrorMsg, so this writes the same key that btn_add_Click
            // and btn_setting_Click read.
            Util.WriteString("AppManager", "DisableReportMonitorSettingErrorMsg", setValue, MainContent.user_setting_file, "utf-8");
        }

        /// <summary>
        /// Sends the row's command with Enable "0" without touching the INI or publishing a topic;
        /// rows without AccMask or Symbol are logged and skipped. There is no try here, so an
        /// exception from the trade API reaches the caller.
        /// </summary>
        public void DeleteSettingToTCore(ReportMonitorSettingData data)
        {
            if (string.IsNullOrEmpty(data.AccMask) || string.IsNullOrEmpty(data.Symbol))
            {
                Func.SystemLogger(Define.LogStatus.STATUS_DEBUG, this, "[DeleteSettingToTCore] SetTradeCustom AccMask=" + data.AccMask + " Symbol=" + data.Symbol + " --> return");
                return;
            }

            string accMask = data.AccMask;
            string symbol = data.Symbol;

            JObject cmdObj = new JObject();
            cmdObj["Command"] = "ReportMonitor";
            cmdObj["ID"] = data.AddTime.ToString("yyyyMMdd_HH:mm:ss.fff");
            cmdObj["Enable"] = "0";
            cmdObj["AlertType"] = data.AlertType.ToString();
            cmdObj["AlertSound"] = (data.AlertSound) ? "1" : "0";
            cmdObj["AccMask"] = data.AccMask;
            cmdObj["Symbol"] = data.Symbol;
            cmdObj["Index"] = data.Index.ToString();
            cmdObj["Condition"] = data.Condition.ToString();
            // The same index-5 scaling as the other command builders, e.g. 40 is sent as "0.4".
            if (data.Index == 5)
                cmdObj["Value"] = (data.Value / 100).ToString();
            else
                cmdObj["Value"] = data.Value.ToString();
            string cmd = cmdObj.ToString(Newtonsoft.Json.Formatting.None);
            string sKey = data.AddTime.ToString("yyyyMMdd_HH:mm:ss.fff");

            MainContent.TradeAdvAPI.SetTradeCustom(data.AccMask, sKey, cmd);
            Func.SystemLogger(Define.LogStatus.STATUS_DEBUG, this, "[DeleteSettingToTCore] SetTradeCustom " + data.AccMask + " " + sKey + " " + cmd);
        }
    }
}
