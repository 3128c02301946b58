/*
 * Builds the risk-setting panel and ties its controls to the user's saved settings. The
 * constructor reads feature flags and the edition (`Common.version_type`, the system name,
 * `Common.IsTW`). These decide which click and value-change handlers are attached, which product
 * entries stay in the list, and which rows are shown or collapsed. It then registers for three
 * named messages and reads the default and user settings. It also styles the panel and fills in
 * the price-shift labels. The price-shift checkbox and spinner handlers each pass the change to
 * `SaveToUserSettingINI`.
 */
using I4Framework;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace APPManager.SystemManager
{
    /// <summary>
    /// RiskSetting.xaml 的互動邏輯
    /// </summary>
    public partial class RiskSetting : UserControl
    {
        public bool already_QueryUserConfig;

        /// <summary>
        /// Starts as an empty list. The fields from here to the queues are public or private state
        /// that this constructor does not touch.
        /// </summary>
        public List<int> list_subUserConfig_funCode = new List<int>();
        /// <summary>
        /// Both timers are System.Threading.Timer, so any callback they run comes on a thread-pool
        /// thread, not the WPF UI thread.
        /// </summary>
        public Timer saveTimer;
        public Timer setToTCoreTimer;

        /// <summary>
        /// Plain string concatenation with no separator added, so `Prop.AppGlobalRootPath` has to
        /// end with a path separator for this to name a file inside that folder.
        /// </summary>
        private string user_setting = Prop.AppGlobalRootPath + "UserSetting.ini";

        /// <summary>
        /// Current product and broker-account selections; both start empty.
        /// </summary>
        private string select_symbol = "";
        private string select_broker_acc = "";

        private string m_userConfig = "";
        private string m_userConfig_default = "";

        /// <summary>
        /// These four flags are read during field initialisation, before the constructor body runs.
        /// Only the exact string "1" turns a feature on; the default "0" or any other value leaves
        /// it off.
        /// </summary>
        private string ShowSetting_TradeAlertMaxQty = Func.GetAppGlobalPermanentData("ShowSetting_TradeAlertMaxQty", "0");
        private string ShowSetting_TradeAlertOpenLimit = Func.GetAppGlobalPermanentData("ShowSetting_TradeAlertOpenLimit", "0");
        private string ShowSetting_TradeAlertTradesAlert = Func.GetAppGlobalPermanentData("ShowSetting_TradeAlertTradesAlert", "0");
        private string ShowSetting_TradeAlertTradesBlock = Func.GetAppGlobalPermanentData("ShowSetting_TradeAlertTradesBlock", "0");

        /// <summary>
        /// One queue of strings and one queue of `myStruct` items, each paired by name with one of
        /// the timers above.
        /// </summary>
        private ConcurrentQueue<string> saveQueue = new ConcurrentQueue<string>();
        private ConcurrentQueue<myStruct> setToTCoreQueue = new ConcurrentQueue<myStruct>();

        public bool fistLoaded = true;

        public RiskSetting()
        {
            InitializeComponent();
            // The static reference is set before the enable check, so it points at this instance
            // even when risk settings are turned off. Each newly built panel replaces it.
            RiskSetting.self = this;

            // The default is "1", so a missing key keeps the panel enabled. With "0" the
            // constructor stops after `InitializeComponent`: no handlers, messages, INI reads,
            // styles or layout changes are applied.
            if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1") == "0")
            {
                return;
            }

            // Add event handler
            Loaded += RiskSetting_Loaded;
            // The Loaded, delete-button, product-list and account handlers, plus the interval,
            // frequency and open-close delay handlers, are attached for every edition.
            btn_delete.Click += btn_delete_Click;
            listBox_product.SelectionChanged += listBox_product_SelectionChanged;
            comboBox_account.SelectionChanged += comboBox_account_SelectionChanged;
            checkBox_interval.Click += checkBox_interval_Click;
            checkBox_frequency.Click += checkBox_frequency_Click;
            checkBox_oc_delay_time.Click += checkBox_oc_delay_time_Click;

            // Editions other than TW get every alert checkbox handler. TW attaches a handler only
            // when the matching flag is "1". For example, with only `ShowSetting_TradeAlertMaxQty`
            // set, the max-qty checkbox responds and the other three do not.
            if (Common.version_type != Common.VersionType.TW)
            {
                checkBox_open_limit.Click += checkBox_open_limit_Click;
                checkBox_maxQty.Click += CheckBox_maxQty_Click;
                checkBox_oc_interval.Click += CheckBox_oc_interval_Click;
                checkBox_place_count.Click += CheckBox_place_count_Click;
                checkBox_cancel_count.Click += CheckBox_cancel_count_Click;
                checkBox_trades_alert.Click += checkBox_trades_alert_Click;
                checkBox_trades_block.Click += checkBox_trades_block_Click;
            }
            else
            {
                if (ShowSetting_TradeAlertMaxQty == "1") checkBox_maxQty.Click += CheckBox_maxQty_Click;
                if (ShowSetting_TradeAlertOpenLimit == "1") checkBox_open_limit.Click += checkBox_open_limit_Click;
                if (ShowSetting_TradeAlertTradesAlert == "1") checkBox_trades_alert.Click += checkBox_trades_alert_Click;
                if (ShowSetting_TradeAlertTradesBlock == "1") checkBox_trades_block.Click += checkBox_trades_block_Click;
            }

            // Price-shift handlers are attached only outside TW. MCTrader still gets them even
            // though its price-shift rows are sized to zero further down.
            if (Common.version_type != Common.VersionType.TW)
            {
                checkBox_OrderPriceShift_Enable1_Buy.Click += CheckBox_OrderPriceShift_Enable1_Buy_Click;
                checkBox_OrderPriceShift_Enable1_Sell.Click += CheckBox_OrderPriceShift_Enable1_Sell_Click;
                checkBox_OrderPriceShift_Enable2.Click += CheckBox_OrderPriceShift_Enable2_Click;
                intUpDown_OrderPriceShift_Ratio_Buy.ValueChanged += IntUpDown_OrderPriceShift_Ratio_Buy_ValueChanged; ;
                intUpDown_OrderPriceShift_Ratio_Sell.ValueChanged += IntUpDown_OrderPriceShift_Ratio_Sell_ValueChanged;
                intUpDown_OrderPriceShift_Tick.ValueChanged += IntUpDown_OrderPriceShift_Tick_ValueChanged;
            }

            intUpDown_interval.ValueChanged += intUpDown_interval_ValueChanged;
            intUpDown_frequency.ValueChanged += intUpDown_frequency_ValueChanged;
            intUpDown_oc_delay_time.ValueChanged += intUpDown_oc_delay_time_ValueChanged;

            // Same split as the checkboxes: TW skips the open-close interval, place and cancel
            // count and interval handlers entirely, and adds the four flagged spinners one by one.
            if (Common.version_type != Common.VersionType.TW)
            {
                intUpDown_open_limit.ValueChanged += intUpDown_open_limit_ValueChanged;
                intUpDown_maxQty.ValueChanged += IntUpDown_maxQty_ValueChanged;
                intUpDown_oc_interval.ValueChanged += IntUpDown_oc_interval_ValueChanged;
                intUpDown_place_count.ValueChanged += IntUpDown_place_count_ValueChanged;
                intUpDown_place_interval.ValueChanged += IntUpDown_place_interval_ValueChanged;
                intUpDown_cancel_count.ValueChanged += IntUpDown_cancel_count_ValueChanged;
                intUpDown_cancel_interval.ValueChanged += IntUpDown_cancel_interval_ValueChanged;
                intUpDown_trades_alert.ValueChanged += intUpDown_trades_alert_ValueChanged;
                intUpDown_trades_block.ValueChanged += intUpDown_trades_block_ValueChanged;
            }
            else
            {
                if (ShowSetting_TradeAlertMaxQty == "1") intUpDown_maxQty.ValueChanged += IntUpDown_maxQty_ValueChanged;
                if (ShowSetting_TradeAlertOpenLimit == "1") intUpDown_open_limit.ValueChanged += intUpDown_open_limit_ValueChanged;
                if (ShowSetting_TradeAlertTradesAlert == "1") intUpDown_trades_alert.ValueChanged += intUpDown_trades_alert_ValueChanged;
                if (ShowSetting_TradeAlertTradesBlock == "1") intUpDown_trades_block.ValueChanged += intUpDown_trades_block_ValueChanged;
            }

            // Registers this panel for three message names, so later posts of those names can
            // reach it.
            Func.RegisterMessage(this, "APPM_AddRiskProduct", false);
            Func.RegisterMessage(this, "APPM_RemoveAllAccountItem", false);
            Func.RegisterMessage(this, "APPM_RemoveAllSymbolItem", false);

            // Get Default UserConfig
            ReadDefaultINI();

            // Get UserConfig Setting from UserSetting.ini
            ReadINI();

            Common.ReadProductKeyName();

            // Set Styles
            try
            {
                // The white, rounded right border and square button styles apply only to window
                // postfix "4" with a non-Dark theme. Any exception here is swallowed, so the panel
                // keeps its default look and construction carries on.
                if (MainContent.MainWindowPostfix == "4" && MainContent.AppExtendedResources != "Dark")
                {
                    border_right.Background = System.Windows.Media.Brushes.White;
                    border_right.BorderBrush = new System.Windows.Media.BrushConverter().ConvertFromString("#888888") as System.Windows.Media.SolidColorBrush;
                    border_right.CornerRadius = new CornerRadius(3);

                    btn_add.Style = Func.GetResource("BlueButtonSquare") as Style;
                    btn_remove.Style = Func.GetResource("RedButtonSquare") as Style;
                }
            }
            catch (Exception){}

            TCoreAPI.Logger.Debug(this, "[RiskSetting] Common.version_type=" + Common.version_type);
            // A JALRELOR system name is treated the same as the JALRELOR version type. These
            // editions use interval and frequency in place of open-close interval and place/cancel
            // counts.
            if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR || Common.version_type == Common.VersionType.TW)
            {
                // Numbered debug lines mark which layout branch ran, so a log shows the path taken
                // for a given edition.
                TCoreAPI.Logger.Debug(this, "[RiskSetting] 1");
                // JALRELOR keeps the future and option entries. TW keeps only the all-products
                // entry.
                if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                {
                    TCoreAPI.Logger.Debug(this, "[RiskSetting] 2");
                    listBox_product.Items.Remove(listBoxItem_all);
                    listBox_product.Items.Remove(listBoxItem_stock);
                }
                else
                {
                    TCoreAPI.Logger.Debug(this, "[RiskSetting] 3");
                    listBox_product.Items.Remove(listBoxItem_future);
                    listBox_product.Items.Remove(listBoxItem_option);
                    listBox_product.Items.Remove(listBoxItem_stock);
                }

                TCoreAPI.Logger.Debug(this, "[RiskSetting] 4");
                // TW hides the max-qty row by default. The `ShowSetting_TradeAlertMaxQty` flag
                // further down can show it again.
                if(Common.version_type == Common.VersionType.TW)
                {
                    line_max_qty.Visibility = Visibility.Collapsed;
                    title_maxQty.Visibility = Visibility.Collapsed;
                    checkBox_maxQty.Visibility = Visibility.Collapsed;
                    stackPanel_maxQty.Visibility = Visibility.Collapsed;
                }

                // In this branch interval and frequency are shown. Open-close interval, place
                // count, cancel count, open limit and both trades rows are collapsed before the
                // flags are applied.
                text_interval.Visibility = Visibility.Visible;
                checkBox_interval.Visibility = Visibility.Visible;
                stackPanel_interval.Visibility = Visibility.Visible;

                text_oc_interval.Visibility = Visibility.Collapsed;
                checkBox_oc_interval.Visibility = Visibility.Collapsed;
                stackPanel_oc_interval.Visibility = Visibility.Collapsed;

                text_frequency.Visibility = Visibility.Visible;
                checkBox_frequency.Visibility = Visibility.Visible;
                stackPanel_frequency.Visibility = Visibility.Visible;

                text_place_count.Visibility = Visibility.Collapsed;
                checkBox_place_count.Visibility = Visibility.Collapsed;
                stackPanel_place_count.Visibility = Visibility.Collapsed;

                line_cancel_count.Visibility = Visibility.Collapsed;
                text_cancel_count.Visibility = Visibility.Collapsed;
                checkBox_cancel_count.Visibility = Visibility.Collapsed;
                stackPanel_cancel_count.Visibility = Visibility.Collapsed;

                text_open_limit.Visibility = Visibility.Collapsed;
                checkBox_open_limit.Visibility = Visibility.Collapsed;
                stackPanel_open_limit.Visibility = Visibility.Collapsed;

                text_trades_alert.Visibility = Visibility.Collapsed;
                checkBox_trades_alert.Visibility = Visibility.Collapsed;
                stackPanel_trades_alert.Visibility = Visibility.Collapsed;

                text_trades_block.Visibility = Visibility.Collapsed;
                checkBox_trades_block.Visibility = Visibility.Collapsed;
                stackPanel_trades_block.Visibility = Visibility.Collapsed;

                TCoreAPI.Logger.Debug(this, "[RiskSetting] 5");
                // Open-close delay time is hidden only for TW. JALRELOR keeps it.
                if (Common.version_type == Common.VersionType.TW)
                {
                    // A TW build therefore never shows open-close delay. Its handlers were still
                    // attached above, since those are edition-independent.
                    line_oc_delay_time.Visibility = Visibility.Collapsed;
                    title_oc_delay_time.Visibility = Visibility.Collapsed;
                    checkBox_oc_delay_time.Visibility = Visibility.Collapsed;
                    stackPanel_oc_delay_time.Visibility = Visibility.Collapsed;
                }

                // The flags override the edition defaults above. They can show these rows for
                // JALRELOR as well as TW.
                if (ShowSetting_TradeAlertMaxQty == "1")
                {
                    line_max_qty.Visibility = Visibility.Visible;
                    title_maxQty.Visibility = Visibility.Visible;
                    checkBox_maxQty.Visibility = Visibility.Visible;
                    stackPanel_maxQty.Visibility = Visibility.Visible;
                }
                if (ShowSetting_TradeAlertOpenLimit == "1")
                {
                    text_open_limit.Visibility = Visibility.Visible;
                    checkBox_open_limit.Visibility = Visibility.Visible;
                    stackPanel_open_limit.Visibility = Visibility.Visible;
                }
                if (ShowSetting_TradeAlertTradesAlert == "1")
                {
                    text_trades_alert.Visibility = Visibility.Visible;
                    checkBox_trades_alert.Visibility = Visibility.Visible;
                    stackPanel_trades_alert.Visibility = Visibility.Visible;
                }
                if (ShowSetting_TradeAlertTradesBlock == "1")
                {
                    text_trades_block.Visibility = Visibility.Visible;
                    checkBox_trades_block.Visibility = Visibility.Visible;
                    stackPanel_trades_block.Visibility = Visibility.Visible;
                }

                // 下單已達提示 與 下單已達後封鎖 若沒有開啟
                // 就移除最前面的標題
                if(text_trades_alert.Visibility == Visibility.Collapsed && text_trades_block.Visibility == Visibility.Collapsed)
                {
                    // The common heading collapses only when both trades rows end up hidden. For
                    // example, TradesAlert "1" with TradesBlock "0" leaves the heading visible
                    // above the one alert row.
                    text_traded_alert_block.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // Editions outside TW and JALRELOR drop the all-products entry and keep future,
                // option and stock. The flags are not consulted here. Max-qty, open-limit and
                // trades rows keep whatever visibility the XAML gives them.
                listBox_product.Items.Remove(listBoxItem_all);

                // The reverse of the branch above: open-close interval, place count and cancel
                // count are shown, and plain interval and frequency are hidden.
                text_interval.Visibility = Visibility.Collapsed;
                checkBox_interval.Visibility = Visibility.Collapsed;
                stackPanel_interval.Visibility = Visibility.Collapsed;

                text_oc_interval.Visibility = Visibility.Visible;
                checkBox_oc_interval.Visibility = Visibility.Visible;
                stackPanel_oc_interval.Visibility = Visibility.Visible;

                text_frequency.Visibility = Visibility.Collapsed;
                checkBox_frequency.Visibility = Visibility.Collapsed;
                stackPanel_frequency.Visibility = Visibility.Collapsed;

                text_place_count.Visibility = Visibility.Visible;
                checkBox_place_count.Visibility = Visibility.Visible;
                stackPanel_place_count.Visibility = Visibility.Visible;

                line_cancel_count.Visibility = Visibility.Visible;
                text_cancel_count.Visibility = Visibility.Visible;
                checkBox_cancel_count.Visibility = Visibility.Visible;
                stackPanel_cancel_count.Visibility = Visibility.Visible;
            }

            // This uses `Common.IsTW` rather than the `version_type` comparison used elsewhere.
            // The three price-shift rows are hidden by zero row height, not by Visibility.
            if (Common.IsTW || Common.version_type == Common.VersionType.MCTrader)
            {
                row_price_shift1.Height = new GridLength(0);
                row_price_shift2.Height = new GridLength(0);
                row_price_shift3.Height = new GridLength(0);
            }
            // Labels, combo items and tooltips for the price-shift section are filled in for every
            // enabled edition, including those whose rows were just sized to zero.
            title_OrderPriceShift.Text = Func.GetResource("APPM.k3639", "委托价格偏离提示").ToString();
            text_OrderPriceShift_Ratio_Buy.Text = Func.GetResource("APPM.k3640.Buy", "买入偏离比例").ToString();
            text_OrderPriceShift_Ratio_Sell.Text = Func.GetResource("APPM.k3640.Sell", "卖出偏离比例").ToString();
            text_OrderPriceShift_Tick.Text = Func.GetResource("APPM.k3641", "最小偏移量(Tick)").ToString();
            comboBoxItem_last.Content = Func.GetResource("APPM.k3643", "最新价").ToString();
            comboBoxItem_hit.Content = Func.GetResource("APPM.k3644", "对手价").ToString();
            comboBoxItem_join.Content = Func.GetResource("APPM.k3645", "本方价").ToString();
            img_OrderPriceShift_Ratio_Buy.ToolTip = Func.GetResource("APPM.k3640.Buy.1", "委托价格相比最新价，上涨达到或超过设置的比例").ToString();
            img_OrderPriceShift_Ratio_Sell.ToolTip = Func.GetResource("APPM.k3640.Sell.1", "委托价格相比最新价，下跌达到或超过设置的比例").ToString();
            img_OrderPriceShift_Tick.ToolTip = Func.GetResource("APPM.k3641.1", "委托价格与基准价格相差的 Tick").ToString();
            // Both "reach" labels use the same resource key, so they always show the same text.
            text_reach1.Text = Func.GetResource("APPM.Reach", "达到").ToString();
            text_reach2.Text = Func.GetResource("APPM.Reach", "达到").ToString();
        }

        /// <summary>
        /// Each price-shift handler here ignores its sender and event data. It calls the same save
        /// routine, so any one change goes through the same path as the others.
        /// </summary>
        private void CheckBox_OrderPriceShift_Enable2_Click(object sender, RoutedEventArgs e)
        {
            SaveToUserSettingINI();
        }

        private void CheckBox_OrderPriceShift_Enable1_Buy_Click(object sender, RoutedEventArgs e)
        {
            SaveToUserSettingINI();
        }

        private void CheckBox_OrderPriceShift_Enable1_Sell_Click(object sender, RoutedEventArgs e)
        {
            SaveToUserSettingINI();
        }

        /// <summary>
        /// The tick, buy-ratio and sell-ratio spinners call `SaveToUserSettingINI` on every
        /// ValueChanged event. Stepping a spinner several times calls it once per step.
        /// </summary>
        private void IntUpDown_OrderPriceShift_Tick_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SaveToUserSettingINI();
        }

        private void IntUpDown_OrderPriceShift_Ratio_Buy_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SaveToUserSettingINI();
        }

        private void IntUpDown_OrderPriceShift_Ratio_Sell_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SaveToUserSettingINI();
        }
    }
}
