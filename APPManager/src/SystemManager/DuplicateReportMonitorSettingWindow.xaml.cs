/*
 * Lets the user edit the two "RepeatOrder" settings, a number of seconds and a count, stored in
 * ReportMonitorSetting.ini under the app root. Window_Loaded fills the two up-down controls from
 * the ini file, with defaults 10 and 5. Each later edit goes through AddSaveQueue, which restarts
 * a one-shot timer. When the timer fires, SaveSetting writes both values back to the ini file and
 * sends them to the trade API as a JSON command through SetToTCore. The window also hooks its
 * template's close button and title-bar drag, and Esc closes it.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using Newtonsoft.Json.Linq;
using TCoreAPI;

namespace APPManager.SystemManager
{
    /// <summary>
    /// DuplicateReportMonitorSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class DuplicateReportMonitorSettingWindow : Window
    {
        /// <summary>
        /// Shared by AddSaveQueue and SaveSetting; null means no save is pending.
        /// </summary>
        public Timer saveTimer;
        string ini_file = Prop.AppRootPath + "ReportMonitorSetting.ini";
        public DuplicateReportMonitorSettingWindow()
        {
            InitializeComponent();
            // Attaches the close and drag handlers from the template; OnApplyTemplate skips any
            // part that GetTemplateChild does not return.
            this.OnApplyTemplate();
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }
        }

        /// <summary>
        /// 視窗載入事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The handlers are detached while the initial values are set, so loading does not
                // queue a save that writes the same values back and resends them.
                intUpDown_time.ValueChanged -= IntUpDown_time_ValueChanged;
                intUpDown_count.ValueChanged -= IntUpDown_count_ValueChanged;

                string second = Util.ReadString("RepeatOrder", "Second", "10", ini_file);
                string count = Util.ReadString("RepeatOrder", "Count", "5", ini_file);

                int valueTime = 0;
                // An unparsable entry falls back to the same default that ReadString uses, e.g.
                // "abc" becomes 10 seconds.
                if (int.TryParse(second, out valueTime))
                { intUpDown_time.Value = valueTime; }
                else
                { intUpDown_time.Value = 10; }

                int valueCount = 0;
                if (int.TryParse(count, out valueCount))
                { intUpDown_count.Value = valueCount; }
                else
                { intUpDown_count.Value = 5; }

                intUpDown_time.ValueChanged += IntUpDown_time_ValueChanged;
                intUpDown_count.ValueChanged += IntUpDown_count_ValueChanged;
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }

        }

        private void IntUpDown_count_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            AddSaveQueue();
        }

        private void IntUpDown_time_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            AddSaveQueue();
        }

        private void SetToTCore()
        {
            try
            {
                // If a control holds no value, reading .Value.Value throws, the catch logs the
                // error, and nothing is sent.
                int second = this.intUpDown_time.Value.Value;
                int count = this.intUpDown_count.Value.Value;
                // For 10 seconds and count 5 this builds
                // {"Command":"RepeatOrder","Second":"10","Count":"5"}, with the numbers sent as
                // strings.
                string param = new JObject()
                {
                    { "Command", "RepeatOrder" },
                    { "Second", second.ToString() },
                    { "Count", count.ToString() },
                }.ToString(Newtonsoft.Json.Formatting.None);

                MainContent.TradeAdvAPI.SetTradeCustom("ALL", "", param);

                Func.SystemLogger(LogStatus.Debug, this,
                    $"[SetToTCore] SetTradeCustom {param}");
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        #region OnApplyTemplate 備註

        public override void OnApplyTemplate()
        {
            Button btnClose = GetTemplateChild("PART_Close") as Button;
            if (btnClose != null)
                btnClose.Click += this.btn_close_Click;

            Border brdTitleBar = GetTemplateChild("PART_TITLEBAR") as Border;
            if (brdTitleBar != null)
                brdTitleBar.MouseLeftButtonDown += this.bdr_MouseLeftButtonDown;
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog.
            this.DialogResult = true;
        }

        #endregion

        /// <summary>
        /// 監控視窗按下Esc關閉視窗
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                DialogResult = true;
            }
        }

        /// <summary>
        /// 加入儲存設定佇列
        /// </summary>
        private void AddSaveQueue()
        {
            try
            {
                // 新增設定存檔timer
                if (saveTimer == null)
                    saveTimer = new Timer(SaveSetting, null, 500, 0);
                else
                    saveTimer.Change(500, 0);    // 半秒後存檔資料
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 儲存設定檔
        /// </summary>
        /// <param name="state"></param>
        private void SaveSetting(object state)
        {
            try
            {
                // The timer is disposed and cleared first, so the next change creates a fresh one.
                if (saveTimer != null)
                {
                    saveTimer.Dispose();
                    saveTimer = null;
                }

                // When sync is null, the write is skipped and the pending change is dropped.
                if (MainContent.sync != null)
                {
                    // The timer callback runs on a thread-pool thread. Send runs the block
                    // synchronously on the context held in sync, and that is where the up-down
                    // controls are read.
                    MainContent.sync.Send(_ =>
                    {
                        // 儲存設定

                        int second = this.intUpDown_time.Value.Value;
                        int count = this.intUpDown_count.Value.Value;
                        // The ini file is written before SetToTCore, so the file keeps the new
                        // values even if the API call throws.
                        Util.WriteString("RepeatOrder", "Second", second.ToString(), ini_file);
                        Util.WriteString("RepeatOrder", "Count", count.ToString(), ini_file);

                        SetToTCore();
                    }, null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
