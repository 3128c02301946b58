/*
 * Fills the risk-setting panel's checkboxes and numeric up-downs for the selected broker account
 * and symbol, then re-wires their change handlers. LoadSetting first detaches the Click and
 * ValueChanged handlers of the controls it will set, and re-attaches the same set at the end. If
 * no trade-alert item exists for the account and symbol, it shows per-category defaults from JSON
 * stored under "ALL" and calls ConfirmChange for each shown key. Otherwise it copies values and
 * ON/OFF status from the shared trade-alert and order-security item lists, reading each under a
 * lock on its dictionary. Outside the TW version it also loads the order-price-shift controls, and
 * throughout, Common.version_type and the ShowSetting_ flags decide which controls are read and
 * written.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TCTradeAccountAPILib;
using TCTradeAdvAPILib;
using TCoreAPI;

namespace APPManager.SystemManager
{
    public partial class RiskSetting : UserControl
    {
        /// <summary>
        /// Reads select_broker_acc and select_symbol as they are at call time and writes only to
        /// controls. The whole body sits in one try block. An exception anywhere is logged at ERROR
        /// level, and the rest of the method, including the handler re-attachment at the end, is
        /// skipped.
        /// </summary>
        private void LoadSetting()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DETAILED, this, "[LoadSetting] start");
                // A stored value of exactly "0" makes the method return before it detaches a
                // handler or touches a control, so the panel keeps what it already showed. Any
                // other value continues, including the "1" passed as the fallback.
                string enableRiskSetting = Func.GetAppGlobalPermanentData("EnableRiskSetting", "1");
                if (enableRiskSetting == "0") return;

                // Click handlers are removed before the controls are set in code and added back at
                // the end. Removing a handler that is not attached does nothing, so pairing each
                // -= with a += here keeps repeated calls from piling up subscriptions.
                checkBox_open_limit.Click -= checkBox_open_limit_Click;
                checkBox_interval.Click -= checkBox_interval_Click;
                checkBox_frequency.Click -= checkBox_frequency_Click;
                checkBox_oc_delay_time.Click -= checkBox_oc_delay_time_Click;
                checkBox_trades_alert.Click -= checkBox_trades_alert_Click;
                checkBox_trades_block.Click -= checkBox_trades_block_Click;
                // Outside TW, the four order-count checkboxes are unwired as well. In TW, only the
                // max-quantity checkbox is, and only when its ShowSetting flag is "1". This branch
                // must match the re-attach branch at the end, so that a handler is only added back
                // where it was taken off.
                if (Common.version_type != Common.VersionType.TW)
                {
                    checkBox_maxQty.Click -= CheckBox_maxQty_Click;
                    checkBox_oc_interval.Click -= CheckBox_oc_interval_Click;
                    checkBox_place_count.Click -= CheckBox_place_count_Click;
                    checkBox_cancel_count.Click -= CheckBox_cancel_count_Click;
                }
                else if (ShowSetting_TradeAlertMaxQty == "1")
                {
                    checkBox_maxQty.Click -= CheckBox_maxQty_Click;
                }
                // ValueChanged handlers are detached the same way, so the Value assignments below
                // do not run them. This list and the re-attach list at the end must stay
                // identical.
                intUpDown_open_limit.ValueChanged -= intUpDown_open_limit_ValueChanged;
                intUpDown_interval.ValueChanged -= intUpDown_interval_ValueChanged;
                intUpDown_frequency.ValueChanged -= intUpDown_frequency_ValueChanged;
                intUpDown_oc_delay_time.ValueChanged -= intUpDown_oc_delay_time_ValueChanged;
                intUpDown_trades_alert.ValueChanged -= intUpDown_trades_alert_ValueChanged;
                intUpDown_trades_block.ValueChanged -= intUpDown_trades_block_ValueChanged;
                // Outside TW, this also covers the place and cancel interval up-downs, which have
                // no checkbox of their own but are filled together with the place and cancel
                // counts.
                if (Common.version_type != Common.VersionType.TW)
                {
                    intUpDown_maxQty.ValueChanged -= IntUpDown_maxQty_ValueChanged;
                    intUpDown_oc_interval.ValueChanged -= IntUpDown_oc_interval_ValueChanged;
                    intUpDown_place_count.ValueChanged -= IntUpDown_place_count_ValueChanged;
                    intUpDown_place_interval.ValueChanged -= IntUpDown_place_interval_ValueChanged;
                    intUpDown_cancel_count.ValueChanged -= IntUpDown_cancel_count_ValueChanged;
                    intUpDown_cancel_interval.ValueChanged -= IntUpDown_cancel_interval_ValueChanged;
                }
                else if (ShowSetting_TradeAlertMaxQty == "1")
                {
                    intUpDown_maxQty.ValueChanged -= IntUpDown_maxQty_ValueChanged;
                }
                // fClear stays true unless a trade-alert item for the selected account carries the
                // selected symbol. True fills the panel from defaults; false fills it from the
                // live items. Only dict_tradeAlertItem decides this, so order-security items are
                // read only when a matching trade-alert item also exists.
                bool fClear = true;
                // The button row is hidden when the selected account key is "ALL" and shown for
                // any other key. This happens before either branch, so it holds in both.
                if (select_broker_acc == "ALL")
                    grid_buttons.Visibility = Visibility.Collapsed;
                else
                    grid_buttons.Visibility = Visibility.Visible;
                // The lock is on the same shared dictionary object that the later item loop locks.
                // This scan does not skip items whose Action is DEL, so a deleted item for the
                // symbol still sends the method into the live-items branch, where that item is
                // then ignored.
                lock (TradeAccount.dict_tradeAlertItem)
                {
                    if (TradeAccount.dict_tradeAlertItem.ContainsKey(select_broker_acc))
                    {
                        if (select_broker_acc == "ALL")
                        {
                            // The first item whose Symbol equals select_symbol clears fClear and
                            // ends the scan. The order of items does not matter here, only whether
                            // any one matches.
                            foreach (var t in TradeAccount.dict_tradeAlertItem[select_broker_acc])
                            {
                                if (t.Symbol == select_symbol)
                                {
                                    fClear = false;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            foreach (var t in TradeAccount.dict_tradeAlertItem[select_broker_acc])
                            {
                                if (t.Symbol == select_symbol)
                                {
                                    fClear = false;
                                    break;
                                }
                            }
                        }
                    }
                }
                // Defaults branch. Every option starts disabled with value 0, except the place and
                // cancel intervals, which start at 1000 and later show as 1 after the division by
                // 1000 below.
                if (fClear)
                {
                    string default_interval = "0";
                    string default_frequency = "0";
                    string default_trades = "0";
                    string default_trades_block = "0";
                    string default_open_limit = "0";
                    string default_oc_delay_time = "0";
                    string default_maxQty = "0";
                    string default_oc_interval = "0";
                    string default_place_count = "0";
                    string default_place_interval = "1000";
                    string default_cancel_count = "0";
                    string default_cancel_interval = "1000";
                    string default_enable_interval = "0";
                    string default_enable_frequency = "0";
                    string default_enable_trades = "0";
                    string default_enable_trades_block = "0";
                    string default_enable_open_limit = "0";
                    string default_enable_oc_delay_time = "0";
                    string default_enable_maxQty = "0";
                    string default_enable_oc_interval = "0";
                    string default_enable_place_count = "0";
                    string default_enable_cancel_count = "0";
                    // Defaults are looked up under the "ALL" entry of
                    // dict_account_setting_default, keyed by symbol category rather than by
                    // symbol. Without that entry, or without the category key, the hard-coded
                    // values above are shown unchanged.
                    if (dict_account_setting_default.ContainsKey("ALL"))
                    {
                        // Maps the symbol to its category key by prefix: "TC.F." gives "FUTURE",
                        // "TC.O." gives "OPTION" and "TC.S." gives "STOCK". An empty symbol gives
                        // "ALL", and any other symbol is looked up under its own text.
                        string select_symbol_exchange = select_symbol;
                        Func.SystemLogger(Define.LogStatus.DETAILED, this, "select_symbol=" + select_symbol);
                        if (select_symbol.StartsWith("TC.F."))
                            select_symbol_exchange = "FUTURE";
                        else if (select_symbol.StartsWith("TC.O."))
                            select_symbol_exchange = "OPTION";
                        else if (select_symbol.StartsWith("TC.S."))
                            select_symbol_exchange = "STOCK";
                        if (select_symbol == "")
                            select_symbol_exchange = "ALL";
                        if (dict_account_setting_default["ALL"].ContainsKey(select_symbol_exchange))
                        {
                            string jsonRawData = dict_account_setting_default["ALL"][select_symbol_exchange];
                            // Parse errors are swallowed here. Fields copied before a failure keep
                            // their JSON values, and later ones keep their hard-coded defaults.
                            // JSON that does not yield an object leaves jsonData null, so the
                            // first index throws and no field is copied.
                            try
                            {
                                JObject jsonData = JsonConvert.DeserializeObject(jsonRawData) as JObject;
                                // Each key is copied only when present, as its JSON text via
                                // ToString, so a JSON number 5 arrives as "5". The interval and
                                // frequency keys are read in every version.
                                if (jsonData["TradeAlert_Interval_Enable"] != null)
                                    default_enable_interval = jsonData["TradeAlert_Interval_Enable"].ToString();
                                if (jsonData["TradeAlert_Interval"] != null)
                                    default_interval = jsonData["TradeAlert_Interval"].ToString();
                                if (jsonData["TradeAlert_Frequency_Enable"] != null)
                                    default_enable_frequency = jsonData["TradeAlert_Frequency_Enable"].ToString();
                                if (jsonData["TradeAlert_Frequency"] != null)
                                    default_frequency = jsonData["TradeAlert_Frequency"].ToString();
                                // Outside TW, every remaining option comes from the JSON,
                                // including the place and cancel intervals, which have no enable
                                // flag.
                                if (Common.version_type != Common.VersionType.TW)
                                {
                                    if (jsonData["TradeAlert_OpenLimit_Enable"] != null)
                                        default_enable_open_limit = jsonData["TradeAlert_OpenLimit_Enable"].ToString();
                                    if (jsonData["TradeAlert_OpenLimit"] != null)
                                        default_open_limit = jsonData["TradeAlert_OpenLimit"].ToString();
                                    if (jsonData["TradeAlert_OcDelayTime_Enable"] != null)
                                        default_enable_oc_delay_time = jsonData["TradeAlert_OcDelayTime_Enable"].ToString();
                                    if (jsonData["TradeAlert_OcDelayTime"] != null)
                                        default_oc_delay_time = jsonData["TradeAlert_OcDelayTime"].ToString();
                                    if (jsonData["TradeAlert_MaxQty_Enable"] != null)
                                        default_enable_maxQty = jsonData["TradeAlert_MaxQty_Enable"].ToString();
                                    if (jsonData["TradeAlert_MaxQty"] != null)
                                        default_maxQty = jsonData["TradeAlert_MaxQty"].ToString();
                                    if (jsonData["TradeAlert_OCInterval_Enable"] != null)
                                        default_enable_oc_interval = jsonData["TradeAlert_OCInterval_Enable"].ToString();
                                    if (jsonData["TradeAlert_OCInterval"] != null)
                                        default_oc_interval = jsonData["TradeAlert_OCInterval"].ToString();
                                    if (jsonData["TradeAlert_PlaceCount_Enable"] != null)
                                        default_enable_place_count = jsonData["TradeAlert_PlaceCount_Enable"].ToString();
                                    if (jsonData["TradeAlert_PlaceCount"] != null)
                                        default_place_count = jsonData["TradeAlert_PlaceCount"].ToString();
                                    if (jsonData["TradeAlert_PlaceInterval"] != null)
                                        default_place_interval = jsonData["TradeAlert_PlaceInterval"].ToString();
                                    if (jsonData["TradeAlert_CancelCount_Enable"] != null)
                                        default_enable_cancel_count = jsonData["TradeAlert_CancelCount_Enable"].ToString();
                                    if (jsonData["TradeAlert_CancelCount"] != null)
                                        default_cancel_count = jsonData["TradeAlert_CancelCount"].ToString();
                                    if (jsonData["TradeAlert_CancelInterval"] != null)
                                        default_cancel_interval = jsonData["TradeAlert_CancelInterval"].ToString();
                                    if (jsonData["TradeAlert_TradesAlert_Enable"] != null)
                                        default_enable_trades = jsonData["TradeAlert_TradesAlert_Enable"].ToString();
                                    if (jsonData["TradeAlert_TradesAlert"] != null)
                                        default_trades = jsonData["TradeAlert_TradesAlert"].ToString();
                                    if (jsonData["TradeAlert_TradesBlock_Enable"] != null)
                                        default_enable_trades_block = jsonData["TradeAlert_TradesBlock_Enable"].ToString();
                                    if (jsonData["TradeAlert_TradesBlock"] != null)
                                        default_trades_block = jsonData["TradeAlert_TradesBlock"].ToString();
                                }
                                else
                                {
                                    // In TW, only four options are read, each only when its
                                    // ShowSetting flag is "1". The open-close delay, open-close
                                    // interval and order-count options keep their hard-coded
                                    // defaults.
                                    if (ShowSetting_TradeAlertMaxQty == "1")
                                    {
                                        if (jsonData["TradeAlert_MaxQty_Enable"] != null)
                                            default_enable_maxQty = jsonData["TradeAlert_MaxQty_Enable"].ToString();
                                        if (jsonData["TradeAlert_MaxQty"] != null)
                                            default_maxQty = jsonData["TradeAlert_MaxQty"].ToString();
                                    }
                                    if (ShowSetting_TradeAlertOpenLimit == "1")
                                    {
                                        if (jsonData["TradeAlert_OpenLimit_Enable"] != null)
                                            default_enable_open_limit = jsonData["TradeAlert_OpenLimit_Enable"].ToString();
                                        if (jsonData["TradeAlert_OpenLimit"] != null)
                                            default_open_limit = jsonData["TradeAlert_OpenLimit"].ToString();
                                    }
                                    if (ShowSetting_TradeAlertTradesAlert == "1")
                                    {
                                        if (jsonData["TradeAlert_TradesAlert_Enable"] != null)
                                            default_enable_trades = jsonData["TradeAlert_TradesAlert_Enable"].ToString();
                                        if (jsonData["TradeAlert_TradesAlert"] != null)
                                            default_trades = jsonData["TradeAlert_TradesAlert"].ToString();
                                    }
                                    if (ShowSetting_TradeAlertTradesBlock == "1")
                                    {
                                        if (jsonData["TradeAlert_TradesBlock_Enable"] != null)
                                            default_enable_trades_block = jsonData["TradeAlert_TradesBlock_Enable"].ToString();
                                        if (jsonData["TradeAlert_TradesBlock"] != null)
                                            default_trades_block = jsonData["TradeAlert_TradesBlock"].ToString();
                                    }
                                }
                            }
                            catch (Exception) { }
                        }
                    }

                    // Applies when the system name starts with "JALRELOR" or the version type is
                    // JALRELOR. Common properties then decide whether the interval and frequency
                    // checkboxes can be used, and bound their up-downs. A block value of "1",
                    // which is also the fallback, disables the checkbox; any other value enables
                    // it.
                    if ((MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR))
                    {
                        string interval_block = Func.GetAppCommonProperty("TradeAlert_Interval_Block", "1").ToString();
                        string frequency_block = Func.GetAppCommonProperty("TradeAlert_Frequency_Block", "1").ToString();
                        string interval_min_key = Func.GetAppCommonProperty("TradeAlert_Interval_Min", "10").ToString();
                        string frequency_max_key = Func.GetAppCommonProperty("TradeAlert_Frequency_Max", "100").ToString();
                        if (interval_block == "1")
                            checkBox_interval.IsEnabled = false;
                        else
                            checkBox_interval.IsEnabled = true;
                        if (frequency_block == "1")
                            checkBox_frequency.IsEnabled = false;
                        else
                            checkBox_frequency.IsEnabled = true;
                        // A minimum or maximum that does not parse falls back to 10 or 100. For
                        // example, "abc" as the interval minimum gives 10. The bounds are set
                        // before any Value below is assigned to these up-downs.
                        int interval_min = 0;
                        if (!int.TryParse(interval_min_key, out interval_min))
                            interval_min = 10;
                        int frequency_max = 0;
                        if (!int.TryParse(frequency_max_key, out frequency_max))
                            frequency_max = 100;
                        intUpDown_interval.Minimum = interval_min;
                        intUpDown_frequency.Maximum = frequency_max;
                    }

                    if (enableRiskSetting == "0")
                    {
                        default_enable_interval = "0";
                        default_enable_frequency = "0";
                        default_enable_trades = "0";
                        default_enable_trades_block = "0";
                        default_enable_open_limit = "0";
                        default_enable_place_count = "0";
                        default_enable_oc_interval = "0";
                        default_enable_cancel_count = "0";
                        default_enable_oc_delay_time = "0";
                        default_enable_maxQty = "0";
                    }
                    // Only the exact string "1" checks a box. "0", a missing key or any other JSON
                    // text, such as a boolean rendered by ToString, leaves it unchecked.
                    if (default_enable_interval == "1")
                        checkBox_interval.IsChecked = true;
                    else
                        checkBox_interval.IsChecked = false;
                    if (default_enable_frequency == "1")
                        checkBox_frequency.IsChecked = true;
                    else
                        checkBox_frequency.IsChecked = false;
                    if (default_enable_trades == "1")
                        checkBox_trades_alert.IsChecked = true;
                    else
                        checkBox_trades_alert.IsChecked = false;
                    if (default_enable_trades_block == "1")
                        checkBox_trades_block.IsChecked = true;
                    else
                        checkBox_trades_block.IsChecked = false;
                    // The open-limit checkbox is set in every version. The ones below are set
                    // outside TW, or in TW only the max-quantity box behind its flag. In TW the
                    // other four are left as they were.
                    if (default_enable_open_limit == "1")
                        checkBox_open_limit.IsChecked = true;
                    else
                        checkBox_open_limit.IsChecked = false;
                    if (Common.version_type != Common.VersionType.TW)
                    {
                        if (default_enable_oc_delay_time == "1")
                            checkBox_oc_delay_time.IsChecked = true;
                        else
                            checkBox_oc_delay_time.IsChecked = false;
                        if (default_enable_maxQty == "1")
                            checkBox_maxQty.IsChecked = true;
                        else
                            checkBox_maxQty.IsChecked = false;
                        if (default_enable_oc_interval == "1")
                            checkBox_oc_interval.IsChecked = true;
                        else
                            checkBox_oc_interval.IsChecked = false;
                        if (default_enable_place_count == "1")
                            checkBox_place_count.IsChecked = true;
                        else
                            checkBox_place_count.IsChecked = false;
                        if (default_enable_cancel_count == "1")
                            checkBox_cancel_count.IsChecked = true;
                        else
                            checkBox_cancel_count.IsChecked = false;
                    }
                    else if (ShowSetting_TradeAlertMaxQty == "1")
                    {
                        if (default_enable_maxQty == "1")
                            checkBox_maxQty.IsChecked = true;
                        else
                            checkBox_maxQty.IsChecked = false;
                    }

                    // Each number that fails int.TryParse is shown as 0. For example, "15" shows
                    // 15, while "" or "1.5" shows 0.
                    int value = 0;
                    if (int.TryParse(default_interval, out value))
                        intUpDown_interval.Value = value;
                    else
                        intUpDown_interval.Value = 0;
                    // Frequency is stored as two parts separated by '/', and only the part before
                    // the slash is shown, so "5/1" shows 5. A value with no slash or with more
                    // than one slash shows 0, such as the default "0" or "5/1/2".
                    string[] tmp_arr = default_frequency.Split('/');
                    if (tmp_arr.Length == 2)
                    {
                        if (int.TryParse(tmp_arr[0], out value))
                            intUpDown_frequency.Value = value;
                        else
                            intUpDown_frequency.Value = 0;
                    }
                    else
                        intUpDown_frequency.Value = 0;
                    if (int.TryParse(default_trades, out value))
                        intUpDown_trades_alert.Value = value;
                    else
                        intUpDown_trades_alert.Value = 0;
                    if (int.TryParse(default_trades_block, out value))
                        intUpDown_trades_block.Value = value;
                    else
                        intUpDown_trades_block.Value = 0;
                    if (int.TryParse(default_open_limit, out value))
                        intUpDown_open_limit.Value = value;
                    else
                        intUpDown_open_limit.Value = 0;
                    if (Common.version_type != Common.VersionType.TW)
                    {
                        if (int.TryParse(default_oc_delay_time, out value))
                            intUpDown_oc_delay_time.Value = value;
                        else
                            intUpDown_oc_delay_time.Value = 0;
                        if (int.TryParse(default_maxQty, out value))
                            intUpDown_maxQty.Value = value;
                        else
                            intUpDown_maxQty.Value = 0;
                        if (int.TryParse(default_oc_interval, out value))
                            intUpDown_oc_interval.Value = value;
                        else
                            intUpDown_oc_interval.Value = 0;
                        if (int.TryParse(default_place_count, out value))
                            intUpDown_place_count.Value = value;
                        else
                            intUpDown_place_count.Value = 0;
                        // The stored place interval is divided by 1000 for display after values
                        // below 1000 are raised to 1000. Integer division means 300 shows 1, 2500
                        // shows 2 and 4000 shows 4. A value that does not parse shows 1.
                        if (int.TryParse(default_place_interval, out value))
                        {
                            if (value < 1000)
                                value = 1000;
                            intUpDown_place_interval.Value = value / 1000;
                        }
                        else
                            intUpDown_place_interval.Value = 1;
                        if (int.TryParse(default_cancel_count, out value))
                            intUpDown_cancel_count.Value = value;
                        else
                            intUpDown_cancel_count.Value = 0;
                        // The cancel interval uses the same conversion as the place interval. For
                        // example, 999 is raised to 1000 and shows 1, and 5000 shows 5.
                        if (int.TryParse(default_cancel_interval, out value))
                        {
                            if (value < 1000)
                                value = 1000;
                            intUpDown_cancel_interval.Value = value / 1000;
                        }
                        else
                            intUpDown_cancel_interval.Value = 1;
                    }
                    else if (ShowSetting_TradeAlertMaxQty == "1")
                    {
                        if (int.TryParse(default_maxQty, out value))
                            intUpDown_maxQty.Value = value;
                        else
                            intUpDown_maxQty.Value = 0;
                    }
                    // ConfirmChange is called once per option key after the controls are filled.
                    // The interval and frequency keys are passed in every version; the others are
                    // passed outside TW, or in TW only behind their ShowSetting flags. The
                    // live-items branch makes no ConfirmChange calls.
                    ConfirmChange("TradeAlert_Interval");
                    ConfirmChange("TradeAlert_Frequency");
                    if (Common.version_type != Common.VersionType.TW)
                    {
                        ConfirmChange("TradeAlert_TradesAlert");
                        ConfirmChange("TradeAlert_TradesBlock");
                        ConfirmChange("TradeAlert_OpenLimit");
                        ConfirmChange("TradeAlert_OcDelayTime");
                        ConfirmChange("TradeAlert_MaxQty");
                        ConfirmChange("TradeAlert_OCInterval");
                        ConfirmChange("TradeAlert_PlaceCount");
                        ConfirmChange("TradeAlert_CancelCount");
                    }
                    else
                    {
                        if (ShowSetting_TradeAlertMaxQty == "1")
                            ConfirmChange("TradeAlert_MaxQty");
                        if (ShowSetting_TradeAlertOpenLimit == "1")
                            ConfirmChange("TradeAlert_OpenLimit");
                        if (ShowSetting_TradeAlertTradesAlert == "1")
                            ConfirmChange("TradeAlert_TradesAlert");
                        if (ShowSetting_TradeAlertTradesBlock == "1")
                            ConfirmChange("TradeAlert_TradesBlock");
                    }
                }
                else
                {
                    // Live-items branch. Six option pairs are first reset to unchecked and 0, in
                    // every version, so an option without a matching item shows as off. The
                    // interval, frequency, open-limit, open-close delay, place-interval and
                    // cancel-interval controls are not reset, and keep their current contents
                    // unless an item below sets them.
                    checkBox_maxQty.IsChecked = false;
                    intUpDown_maxQty.Value = 0;
                    checkBox_trades_alert.IsChecked = false;
                    intUpDown_trades_alert.Value = 0;
                    checkBox_trades_block.IsChecked = false;
                    intUpDown_trades_block.Value = 0;
                    checkBox_oc_interval.IsChecked = false;
                    intUpDown_oc_interval.Value = 0;
                    checkBox_place_count.IsChecked = false;
                    intUpDown_place_count.Value = 0;
                    checkBox_cancel_count.IsChecked = false;
                    intUpDown_cancel_count.Value = 0;
                    lock (TradeAccount.dict_tradeAlertItem)
                    {
                        if (TradeAccount.dict_tradeAlertItem.ContainsKey(select_broker_acc))
                        {
                            foreach (var t in TradeAccount.dict_tradeAlertItem[select_broker_acc])
                            {
                                // Null entries, items whose Action is DEL and items for other
                                // symbols are skipped. Items are applied in list order, so when
                                // several set the same option, the last one wins.
                                if (t == null) continue;
                                if (t.Action == TCoreAPI.WebSocket.APIAction.DEL) continue;
                                if (t.Symbol != select_symbol) continue;
                                string account = t.Account;
                                // When Common.IsTW is set, the account is masked with Util.MaskID
                                // before it goes into the log line. The value on the item itself
                                // is not changed.
                                if (Common.IsTW) account = Util.MaskID(t.Account);
                                Func.SystemLogger(Define.LogStatus.DETAILED, this, "[LoadSetting] TradeAlertItem Account=" + account + " Symbol=" + t.Symbol + " Action=" + t.Action + " AlertID=" + t.AlertID + " ConditionType=" + t.ConditionType + " Exchange=" + t.Exchange + " Frequency=" + t.Frequency + " Interval=" + t.Interval + " Side=" + t.Side + " Status=" + t.Status + " SymbolType=" + t.SymbolType + " Trades=" + t.Trades + " UserKey=" + t.UserKey + " Extend=" + t.Extend);
                                // The first four options form an if/else-if chain, so each item
                                // sets at most one of interval, frequency, trades alert and trades
                                // block. The tests run in that order. For example, an item with
                                // Interval 3 and Frequency "5/1" only updates the interval. Status
                                // ON checks the box, and any other status unchecks it.
                                if (t.UserKey == "TradeAlert_Interval" || t.Interval > 0)
                                {
                                    intUpDown_interval.Value = t.Interval;
                                    if (t.Status == TCoreAPI.WebSocket.RiskStatus.ON)
                                        checkBox_interval.IsChecked = true;
                                    else
                                        checkBox_interval.IsChecked = false;
                                }
                                else if (t.UserKey == "TradeAlert_Frequency" || (t.Frequency != null && t.Frequency != "" && t.Frequency != "/"))
                                {
                                    // A frequency needs at least two '/' parts. "5/1" shows 5, and
                                    // a first part that is not a number shows 0. A frequency
                                    // without a slash leaves both frequency controls unchanged.
                                    string[] frequencys = t.Frequency.Split('/');
                                    if (frequencys.Length > 1)
                                    {
                                        int value1 = 0;
                                        if (int.TryParse(frequencys[0], out value1))
                                            intUpDown_frequency.Value = value1;
                                        else
                                            intUpDown_frequency.Value = 0;
                                        if (t.Status == TCoreAPI.WebSocket.RiskStatus.ON)
                                            checkBox_frequency.IsChecked = true;
                                        else
                                            checkBox_frequency.IsChecked = false;
                                    }
                                }
                                else if (t.UserKey == "TradeAlert_TradesAlert" || (t.Trades > 0 && t.ConditionType == TCoreAPI.WebSocket.RiskConditionType.ALERT))
                                {
                                    // Outside TW, trades alert is always shown; in TW it is shown
                                    // only behind its ShowSetting flag. In TW with the flag off, a
                                    // matching item is still taken by this branch, so it changes
                                    // nothing and cannot fall through to trades block.
                                    if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertTradesAlert == "1")
                                    {
                                        intUpDown_trades_alert.Value = t.Trades;
                                        if (t.Status == TCoreAPI.WebSocket.RiskStatus.ON)
                                            checkBox_trades_alert.IsChecked = true;
                                        else
                                            checkBox_trades_alert.IsChecked = false;
                                    }
                                }
                                else if (t.UserKey == "TradeAlert_TradesBlock" || (t.Trades > 0 && t.ConditionType == TCoreAPI.WebSocket.RiskConditionType.BLOCK))
                                {
                                    // Trades block follows the same rule as trades alert: it is
                                    // shown outside TW, or in TW when its own ShowSetting flag is
                                    // "1".
                                    if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertTradesBlock == "1")
                                    {
                                        intUpDown_trades_block.Value = t.Trades;
                                        if (t.Status == TCoreAPI.WebSocket.RiskStatus.ON)
                                            checkBox_trades_block.IsChecked = true;
                                        else
                                            checkBox_trades_block.IsChecked = false;
                                    }
                                }

                                // The Extend-based options are separate if statements outside the
                                // chain above. One item can therefore set several of them as well
                                // as one of the first four. A UserKey match, or the key name
                                // appearing anywhere in the Extend text, triggers a JSON parse of
                                // Extend. A parse failure is swallowed and leaves that option's
                                // controls at their reset values.
                                if (t.UserKey == "TradeAlert_MaxQty" || t.Extend.Contains("MaxQty"))
                                {
                                    try
                                    {
                                        if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertMaxQty == "1")
                                        {
                                            // The value and box change together only when "MaxQty"
                                            // parses as an integer. Otherwise both keep the
                                            // unchecked and 0 set at the start of this branch.
                                            JObject jsonData = JsonConvert.DeserializeObject(t.Extend) as JObject;
                                            if (jsonData["MaxQty"] != null)
                                            {
                                                string default_maxQty1 = jsonData["MaxQty"].ToString();
                                                int value1 = 0;
                                                if (int.TryParse(default_maxQty1, out value1))
                                                {
                                                    intUpDown_maxQty.Value = value1;
                                                    if (t.Status == TCoreAPI.WebSocket.RiskStatus.ON)
                                                        checkBox_maxQty.IsChecked = true;
                                                    else
                                                        checkBox_maxQty.IsChecked = false;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception) { }
                                }
                                if (t.UserKey == "TradeAlert_OCInterval" || t.Extend.Contains("OCInterval"))
                                {
                                    try
                                    {
                                        // The open-close interval is shown only outside TW. In TW,
                                        // a matching item leaves these controls at their reset
                                        // values.
                                        if (Common.version_type != Common.VersionType.TW)
                                        {
                                            JObject jsonData = JsonConvert.DeserializeObject(t.Extend) as JObject;
                                            if (jsonData["OCInterval"] != null)
                                            {
                                                string default_oc_interval1 = jsonData["OCInterval"].ToString();
                                                int value1 = 0;
                                                if (int.TryParse(default_oc_interval1, out value1))
                                                {
                                                    intUpDown_oc_interval.Value = value1;
                                                    if (t.Status == TCoreAPI.WebSocket.RiskStatus.ON)
                                                        checkBox_oc_interval.IsChecked = true;
                                                    else
                                                        checkBox_oc_interval.IsChecked = false;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception) { }
                                }
                                // The place count is read outside TW only. The count and its
                                // checkbox change only when "PlaceCount" parses as an integer.
                                if (t.UserKey == "TradeAlert_PlaceCount" || t.Extend.Contains("PlaceCount"))
                                {
                                    try
                                    {
                                        if (Common.version_type != Common.VersionType.TW)
                                        {
                                            JObject jsonData = JsonConvert.DeserializeObject(t.Extend) as JObject;
                                            if (jsonData["PlaceCount"] != null)
                                            {
                                                string default_place_count1 = jsonData["PlaceCount"].ToString();
                                                int value1 = 0;
                                                if (int.TryParse(default_place_count1, out value1))
                                                {
                                                    intUpDown_place_count.Value = value1;
                                                    if (t.Status == TCoreAPI.WebSocket.RiskStatus.ON)
                                                        checkBox_place_count.IsChecked = true;
                                                    else
                                                        checkBox_place_count.IsChecked = false;
                                                }
                                            }
                                            // On this path the place interval is read from the
                                            // same Extend JSON. A missing or non-integer
                                            // "PlaceInterval" shows 1. Otherwise it is raised to
                                            // at least 1000 and divided by 1000, so 1500 shows 1
                                            // and 3000 shows 3.
                                            if (jsonData["PlaceInterval"] != null)
                                            {
                                                string default_place_interval1 = jsonData["PlaceInterval"].ToString();
                                                int value1 = 0;
                                                if (int.TryParse(default_place_interval1, out value1))
                                                {
                                                    if (value1 < 1000) value1 = 1000;
                                                    intUpDown_place_interval.Value = value1 / 1000;
                                                }
                                                else
                                                    intUpDown_place_interval.Value = 1;
                                            }
                                            else
                                                intUpDown_place_interval.Value = 1;
                                        }
                                    }
                                    catch (Exception) { }
                                }
                                // The cancel count mirrors the place count, reading "CancelCount"
                                // and "CancelInterval" from Extend with the same clamping and
                                // division.
                                if (t.UserKey == "TradeAlert_CancelCount" || t.Extend.Contains("CancelCount"))
                                {
                                    try
                                    {
                                        if (Common.version_type != Common.VersionType.TW)
                                        {
                                            JObject jsonData = JsonConvert.DeserializeObject(t.Extend) as JObject;
                                            if (jsonData["CancelCount"] != null)
                                            {
                                                string default_cancel_count1 = jsonData["CancelCount"].ToString();
                                                int value1 = 0;
                                                if (int.TryParse(default_cancel_count1, out value1))
                                                {
                                                    intUpDown_cancel_count.Value = value1;
                                                    if (t.Status == TCoreAPI.WebSocket.RiskStatus.ON)
                                                        checkBox_cancel_count.IsChecked = true;
                                                    else
                                                        checkBox_cancel_count.IsChecked = false;
                                                }
                                            }
                                            // A missing or non-integer "CancelInterval" shows 1.
                                            // For example, 800 is raised to 1000 and shows 1.
                                            if (jsonData["CancelInterval"] != null)
                                            {
                                                string default_cancel_interval1 = jsonData["CancelInterval"].ToString();
                                                int value1 = 0;
                                                if (int.TryParse(default_cancel_interval1, out value1))
                                                {
                                                    if (value1 < 1000) value1 = 1000;
                                                    intUpDown_cancel_interval.Value = value1 / 1000;
                                                }
                                                else
                                                    intUpDown_cancel_interval.Value = 1;
                                            }
                                            else
                                                intUpDown_cancel_interval.Value = 1;
                                        }
                                    }
                                    catch (Exception) { }
                                }
                            }
                        }
                    }
                    // Order-security items live in a separate dictionary and carry the open limit
                    // and the open-close delay. The same skip, masking and last-wins rules apply
                    // as for trade-alert items.
                    lock (Setting.dict_orderSecurityItem)
                    {
                        if (Setting.dict_orderSecurityItem.ContainsKey(select_broker_acc))
                        {
                            foreach (var t in Setting.dict_orderSecurityItem[select_broker_acc])
                            {
                                if (t == null) continue;
                                if (t.Action == TCoreAPI.WebSocket.APIAction.DEL) continue;
                                if (t.Symbol != select_symbol) continue;
                                string account = t.Account;
                                if (Common.IsTW) account = Util.MaskID(t.Account);
                                Func.SystemLogger(Define.LogStatus.DETAILED, this, "[LoadSetting] OrderSecurityItem Account=" + account + " Symbol=" + t.Symbol + " Action=" + t.Action + " AlertID=" + t.AlertID + " OcDelayTime=" + t.OcDelayTime + " OpenLimit=" + t.OpenLimit + " Status=" + t.Status + " UserKey=" + t.UserKey);
                                // This is another if/else-if. An item with a positive OpenLimit,
                                // or with the open-limit UserKey, never updates the delay, even if
                                // its OcDelayTime is set. The open limit is shown outside TW, or
                                // in TW behind its flag; the delay is shown only outside TW.
                                if (t.UserKey == "TradeAlert_OpenLimit" || t.OpenLimit > 0)
                                {
                                    if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertOpenLimit == "1")
                                    {
                                        intUpDown_open_limit.Value = t.OpenLimit;
                                        if (t.Status == TCoreAPI.WebSocket.RiskStatus.ON)
                                            checkBox_open_limit.IsChecked = true;
                                        else
                                            checkBox_open_limit.IsChecked = false;
                                    }
                                }
                                else if (t.UserKey == "TradeAlert_OcDelayTime" || t.OcDelayTime > 0)
                                {
                                    if (Common.version_type != Common.VersionType.TW)
                                    {
                                        intUpDown_oc_delay_time.Value = t.OcDelayTime;
                                        if (t.Status == TCoreAPI.WebSocket.RiskStatus.ON)
                                            checkBox_oc_delay_time.IsChecked = true;
                                        else
                                            checkBox_oc_delay_time.IsChecked = false;
                                    }
                                }
                            }
                        }
                    }
                }

                // Outside TW, the order-price-shift controls are loaded after either branch. The
                // fallbacks are "1" for the three checkboxes, and 50, 50 and 10 for the buy ratio,
                // sell ratio and tick.
                if (Common.version_type != Common.VersionType.TW)
                {
                    string value1 = "1";
                    string value2 = "1";
                    string value3 = "1";
                    string value4 = "50";
                    string value5 = "50";
                    string value6 = "10";
                    lock (dict_account_setting2)
                    {
                        // Picks where the settings come from: the selected account when its entry
                        // has a key equal to select_symbol, otherwise "ALL". If "ALL" has no such
                        // key either, the loop finds nothing and the controls keep their previous
                        // contents. The fallbacks above are therefore used only for fields missing
                        // from a matching JSON.
                        string best_match_account = select_broker_acc;
                        if (!dict_account_setting2.ContainsKey(select_broker_acc))
                            best_match_account = "ALL";
                        else if (!dict_account_setting2[best_match_account].Keys.ToList().Contains(select_symbol))
                            best_match_account = "ALL";
                        if (dict_account_setting2.ContainsKey(best_match_account))
                        {
                            foreach (string t in dict_account_setting2[best_match_account].Keys.ToList())
                            {
                                if (t != select_symbol) continue;
                                // This parse has no local catch. Invalid JSON jumps to the outer
                                // catch, which logs the error and skips the handler re-attachment
                                // at the end.
                                JObject jsonData = JsonConvert.DeserializeObject(dict_account_setting2[best_match_account][t]) as JObject;
                                if (jsonData["OrderPriceShift_Enable1_Buy"] != null)
                                    value1 = jsonData["OrderPriceShift_Enable1_Buy"].ToString();
                                if (jsonData["OrderPriceShift_Enable1_Sell"] != null)
                                    value2 = jsonData["OrderPriceShift_Enable1_Sell"].ToString();
                                if (jsonData["OrderPriceShift_Enable2"] != null)
                                    value3 = jsonData["OrderPriceShift_Enable2"].ToString();
                                if (jsonData["OrderPriceShift_Ratio_Buy"] != null)
                                    value4 = jsonData["OrderPriceShift_Ratio_Buy"].ToString();
                                if (jsonData["OrderPriceShift_Ratio_Sell"] != null)
                                    value5 = jsonData["OrderPriceShift_Ratio_Sell"].ToString();
                                if (jsonData["OrderPriceShift_Tick"] != null)
                                    value6 = jsonData["OrderPriceShift_Tick"].ToString();
                                // As with the risk options, only the exact string "1" checks each
                                // order-price-shift box; any other text unchecks it.
                                if (value1 == "1")
                                    checkBox_OrderPriceShift_Enable1_Buy.IsChecked = true;
                                else
                                    checkBox_OrderPriceShift_Enable1_Buy.IsChecked = false;
                                if (value2 == "1")
                                    checkBox_OrderPriceShift_Enable1_Sell.IsChecked = true;
                                else
                                    checkBox_OrderPriceShift_Enable1_Sell.IsChecked = false;
                                if (value3 == "1")
                                    checkBox_OrderPriceShift_Enable2.IsChecked = true;
                                else
                                    checkBox_OrderPriceShift_Enable2.IsChecked = false;
                                // A ratio or tick that is not an integer falls back to 50, 50 or
                                // 10, matching the string fallbacks above.
                                int value7 = 0;
                                if (int.TryParse(value4, out value7))
                                    intUpDown_OrderPriceShift_Ratio_Buy.Value = value7;
                                else
                                    intUpDown_OrderPriceShift_Ratio_Buy.Value = 50;
                                if (int.TryParse(value5, out value7))
                                    intUpDown_OrderPriceShift_Ratio_Sell.Value = value7;
                                else
                                    intUpDown_OrderPriceShift_Ratio_Sell.Value = 50;
                                if (int.TryParse(value6, out value7))
                                    intUpDown_OrderPriceShift_Tick.Value = value7;
                                else
                                    intUpDown_OrderPriceShift_Tick.Value = 10;
                            }
                        }
                    }
                }

                // Re-attaches exactly the handlers detached at the start, using the same version
                // and flag branches, so user edits made from here on reach the handlers again.
                checkBox_open_limit.Click += checkBox_open_limit_Click;
                checkBox_interval.Click += checkBox_interval_Click;
                checkBox_frequency.Click += checkBox_frequency_Click;
                checkBox_oc_delay_time.Click += checkBox_oc_delay_time_Click;
                checkBox_trades_alert.Click += checkBox_trades_alert_Click;
                checkBox_trades_block.Click += checkBox_trades_block_Click;
                if (Common.version_type != Common.VersionType.TW)
                {
                    checkBox_maxQty.Click += CheckBox_maxQty_Click;
                    checkBox_oc_interval.Click += CheckBox_oc_interval_Click;
                    checkBox_place_count.Click += CheckBox_place_count_Click;
                    checkBox_cancel_count.Click += CheckBox_cancel_count_Click;
                }
                else if (ShowSetting_TradeAlertMaxQty == "1")
                {
                    checkBox_maxQty.Click += CheckBox_maxQty_Click;
                }
                intUpDown_open_limit.ValueChanged += intUpDown_open_limit_ValueChanged;
                intUpDown_interval.ValueChanged += intUpDown_interval_ValueChanged;
                intUpDown_frequency.ValueChanged += intUpDown_frequency_ValueChanged;
                intUpDown_oc_delay_time.ValueChanged += intUpDown_oc_delay_time_ValueChanged;
                intUpDown_trades_alert.ValueChanged += intUpDown_trades_alert_ValueChanged;
                intUpDown_trades_block.ValueChanged += intUpDown_trades_block_ValueChanged;
                if (Common.version_type != Common.VersionType.TW)
                {
                    intUpDown_maxQty.ValueChanged += IntUpDown_maxQty_ValueChanged;
                    intUpDown_oc_interval.ValueChanged += IntUpDown_oc_interval_ValueChanged;
                    intUpDown_place_count.ValueChanged += IntUpDown_place_count_ValueChanged;
                    intUpDown_place_interval.ValueChanged += IntUpDown_place_interval_ValueChanged;
                    intUpDown_cancel_count.ValueChanged += IntUpDown_cancel_count_ValueChanged;
                    intUpDown_cancel_interval.ValueChanged += IntUpDown_cancel_interval_ValueChanged;
                }
                else if (ShowSetting_TradeAlertMaxQty == "1")
                {
                    intUpDown_maxQty.ValueChanged += IntUpDown_maxQty_ValueChanged;
                }
            }
            catch (Exception ex)
            {
                // Logs the message and stack trace at ERROR level. Nothing is rethrown, so the
                // caller sees a normal return even when the panel is only partly filled.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
