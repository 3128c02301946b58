/*
 * Stores per-account, per-product risk and trade-alert settings, sends them to the trading core,
 * and handles the related form events. AddSetToTCoreQueue puts a setting object on setToTCoreQueue
 * and starts a one-shot timer. SetToTCore then runs on a thread-pool thread, waits for both trade
 * APIs to connect, and empties the queue. It turns each JSON key into a TradeAlertItem or an
 * OrderSecurityItem, registers it through TradeAccount.self, and records it in shared per-account
 * dictionaries under lock. DeleteAccount uses those dictionaries to undo the registrations for one
 * account. ReadINI and ReadDefaultINI fill dictionaries keyed by INI section, and the checkbox and
 * list handlers feed ConfirmChange and LoadSetting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using I4Framework;
using Xceed.Wpf.Toolkit;
using System.Threading;
using TCTradeAccountAPILib;
using TCTradeAdvAPILib;
using TCoreAPI;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Collections.Concurrent;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Interaction logic for RiskSetting.xaml
    /// </summary>
    public partial class RiskSetting : UserControl
    {
        /// <summary>
        /// Queues one account/product setting object for SetToTCore and makes sure a drain is
        /// scheduled; dueTime is the delay in milliseconds before that drain starts.
        /// </summary>
        private void AddSetToTCoreQueue(string account, string product, JObject jobj_setting, int dueTime)
        {
            // On TW builds the account is passed through Util.MaskID before logging, so the log
            // never holds the plain account; other builds log it unchanged.
            if (Common.IsTW) {
                Func.SystemLogger(
                    Define.LogStatus.DEBUG, this,
                    "[AddSetToTCoreQueue] " +
                    "account=" + Util.MaskID(account) +
                    " product=" + product +
                    " jobj_setting=" + jobj_setting.ToString(Newtonsoft.Json.Formatting.None, null));
            } else {
                Func.SystemLogger(
                    Define.LogStatus.DEBUG, this,
                    "[AddSetToTCoreQueue] " +
                    "account=" + account +
                    " product=" + product +
                    " jobj_setting=" + jobj_setting.ToString(Newtonsoft.Json.Formatting.None, null));
            }

            // The item is enqueued before the timer check, so a drain that is already running can
            // still pick it up on its next TryDequeue.
            try {
                myStruct x = new myStruct();
                x.account = account;
                x.product = product;
                x.jobj_setting = jobj_setting;
                setToTCoreQueue.Enqueue(x);

                // A timer is created only when none exists, so calls made while one is pending
                // only add to the queue and do not schedule a second drain.
                if (setToTCoreTimer == null) {
                    // Period 0 makes System.Threading.Timer fire exactly once; for example,
                    // dueTime 1000 runs SetToTCore once after one second, with a null state.
                    setToTCoreTimer = new Timer(new TimerCallback(SetToTCore), null, dueTime, 0);
                }
            } catch (Exception ex) {
                Func.SystemLogger(
                    Define.LogStatus.FATAL, this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Timer callback that drains setToTCoreQueue. It turns every recognised setting key into
        /// core alert or order-security items and disposes the timer when the queue is empty.
        /// </summary>
        private void SetToTCore(object state)
        {
            try {
                // Polls every 500 ms with no upper limit until both the account API and the
                // advanced API report connected. While it waits the timer stays non-null, so new
                // settings only queue up behind it.
                while (!MainContent.tradeAccountAPI_connected || !MainContent.tradeAdvAPI_connected) {
                    Thread.Sleep(500);
                }

                // Drains until TryDequeue fails, so items added during the loop are handled in the
                // same run.
                while (true) {
                    myStruct x;
                    if (!setToTCoreQueue.TryDequeue(out x))
                        break;

                    string account = x.account;
                    string product = x.product;
                    JObject jobj_setting = x.jobj_setting;

                    if (Common.IsTW) {
                        Func.SystemLogger(
                            Define.LogStatus.DEBUG, this,
                            "[SetToTCore] " +
                            "account=" + Util.MaskID(account) +
                            " product=" + product +
                            " jobj_setting=" + jobj_setting.ToString(Newtonsoft.Json.Formatting.None, null));
                    } else {
                        Func.SystemLogger(
                            Define.LogStatus.DEBUG, this,
                            "[SetToTCore] " +
                            "account=" + account +
                            " product=" + product +
                            " jobj_setting=" + jobj_setting.ToString(Newtonsoft.Json.Formatting.None, null));
                    }

                    // The key names are copied into a list so that the PlaceCount and CancelCount
                    // cases can check whether their companion interval keys are present.
                    List<string> keys = jobj_setting.Properties().Select(p => p.Name).ToList();
                    foreach (string key in keys) {
                        // A new alert item is built for every key and identified by UserKey = key;
                        // keys that no case claims drop it again by setting it to null.
                        TradeAlertItem item = TradeAccount.self.NewTradeAlertItem(account, product);
                        item.Action = (int)Define.ACTION.LAST_OR_INSERT;
                        item.UserKey = key;

                        // int.TryParse leaves 0 on failure, so "abc" or "12.5" both give value 0;
                        // the raw text is kept in svalue for settings that are not integers.
                        int value = 0;
                        int.TryParse(jobj_setting[key].ToString(), out value);
                        string svalue = jobj_setting[key].ToString();

                        // Only the main setting keys produce items. Companion keys such as
                        // "..._Enable" or "TradeAlert_PlaceInterval" reach the default case on
                        // their own pass and yield nothing.
                        switch (key) {
                        case "TradeAlert_Interval":
                            {
                                // The interval is sent as an integer with ConditionType 1.
                                item.Interval = value;
                                item.ConditionType = 1;

                                int enable = 0;
                                // Each case reads its matching "_Enable" key from the same object
                                // and uses it as Status; non-numeric text gives 0.
                                int.TryParse(jobj_setting["TradeAlert_Interval_Enable"].ToString(), out enable);
                                item.Status = enable;
                                break;
                            }
                        case "TradeAlert_Frequency":
                            {
                                // Frequency is the only alert that takes the raw string instead of
                                // the parsed integer.
                                item.Frequency = svalue;
                                item.ConditionType = 1;

                                int enable = 0;
                                int.TryParse(jobj_setting["TradeAlert_Frequency_Enable"].ToString(), out enable);
                                item.Status = enable;
                                break;
                            }
                        case "TradeAlert_TradesAlert":
                            {
                                // On TW and JALRELOR builds, this alert is registered only when
                                // its show-setting flag is "1". Other builds always register it.
                                if ((Common.version_type == Common.VersionType.TW ||
                                     Common.version_type == Common.VersionType.JALRELOR) &&
                                    ShowSetting_TradeAlertTradesAlert != "1") {
                                    // item is cleared so that no alert is registered for this key.
                                    item = null;
                                    break;
                                }

                                // TradesAlert and TradesBlock both set Trades; they differ only in
                                // ConditionType, which is 0 here and 1 for TradesBlock.
                                item.Trades = value;
                                item.ConditionType = 0;

                                int enable = 0;
                                int.TryParse(jobj_setting["TradeAlert_TradesAlert_Enable"].ToString(), out enable);
                                item.Status = enable;
                                break;
                            }
                        case "TradeAlert_TradesBlock":
                            {
                                // Uses the same build gating as TradesAlert, but with its own
                                // show-setting flag.
                                if ((Common.version_type == Common.VersionType.TW ||
                                     Common.version_type == Common.VersionType.JALRELOR) &&
                                    ShowSetting_TradeAlertTradesBlock != "1") {
                                    item = null;
                                    break;
                                }

                                // ConditionType 1 is what separates a block from the TradesAlert
                                // item above.
                                item.Trades = value;
                                item.ConditionType = 1;

                                int enable = 0;
                                int.TryParse(jobj_setting["TradeAlert_TradesBlock_Enable"].ToString(), out enable);
                                item.Status = enable;
                                break;
                            }
                        case "TradeAlert_MaxQty":
                            {
                                // MaxQty is gated only on TW. JALRELOR always registers it.
                                if (Common.version_type == Common.VersionType.TW &&
                                    ShowSetting_TradeAlertMaxQty != "1") {
                                    item = null;
                                    break;
                                }

                                // The limit travels as JSON text in Extend; for example, value 500
                                // gives {"MaxQty":500}.
                                JObject extend = new JObject();
                                extend["MaxQty"] = value;
                                item.Extend = extend.ToString(Newtonsoft.Json.Formatting.None, null);
                                item.ConditionType = 1;

                                int enable = 0;
                                int.TryParse(jobj_setting["TradeAlert_MaxQty_Enable"].ToString(), out enable);
                                item.Status = enable;
                                break;
                            }
                        case "TradeAlert_OCInterval":
                            {
                                // On TW and JALRELOR builds, OCInterval is skipped.
                                if (Common.version_type == Common.VersionType.TW ||
                                    Common.version_type == Common.VersionType.JALRELOR) {
                                    item = null;
                                    break;
                                }

                                // Same Extend form as MaxQty, for example {"OCInterval":30} for
                                // value 30.
                                JObject extend = new JObject();
                                extend["OCInterval"] = value;
                                item.Extend = extend.ToString(Newtonsoft.Json.Formatting.None, null);
                                item.ConditionType = 1;

                                int enable = 0;
                                int.TryParse(jobj_setting["TradeAlert_OCInterval_Enable"].ToString(), out enable);
                                item.Status = enable;
                                break;
                            }
                        // Like OCInterval, PlaceCount is dropped on TW and JALRELOR builds.
                        case "TradeAlert_PlaceCount":
                            {
                                if (Common.version_type == Common.VersionType.TW ||
                                    Common.version_type == Common.VersionType.JALRELOR) {
                                    item = null;
                                    break;
                                }

                                JObject extend = new JObject();
                                extend["PlaceCount"] = value;
                                // PlaceInterval is added only when the object carries that key,
                                // and it is raised to at least 1000. For example, "300" becomes
                                // 1000, "2500" stays 2500, and "x" parses to 0 and is then raised
                                // to 1000, giving {"PlaceCount":5,"PlaceInterval":1000}.
                                if (keys.Contains("TradeAlert_PlaceInterval")) {
                                    int v = 1000;
                                    int.TryParse(jobj_setting["TradeAlert_PlaceInterval"].ToString(), out v);
                                    if (v < 1000) {
                                        v = 1000;
                                    }
                                    extend["PlaceInterval"] = v;
                                }
                                item.Extend = extend.ToString(Newtonsoft.Json.Formatting.None, null);
                                item.ConditionType = 1;

                                int enable = 0;
                                int.TryParse(jobj_setting["TradeAlert_PlaceCount_Enable"].ToString(), out enable);
                                item.Status = enable;
                                break;
                            }
                        case "TradeAlert_CancelCount":
                            {
                                if (Common.version_type == Common.VersionType.TW ||
                                    Common.version_type == Common.VersionType.JALRELOR) {
                                    item = null;
                                    break;
                                }

                                // Mirrors PlaceCount: CancelCount goes into Extend, together with
                                // CancelInterval raised to at least 1000 when that key is present.
                                JObject extend = new JObject();
                                extend["CancelCount"] = value;
                                if (keys.Contains("TradeAlert_CancelInterval")) {
                                    int v = 1000;
                                    int.TryParse(jobj_setting["TradeAlert_CancelInterval"].ToString(), out v);
                                    if (v < 1000) {
                                        v = 1000;
                                    }
                                    extend["CancelInterval"] = v;
                                }
                                item.Extend = extend.ToString(Newtonsoft.Json.Formatting.None, null);
                                item.ConditionType = 1;

                                int enable = 0;
                                int.TryParse(jobj_setting["TradeAlert_CancelCount_Enable"].ToString(), out enable);
                                item.Status = enable;
                                break;
                            }
                        // Any key not listed above, including the "_Enable" and interval
                        // companions, registers no alert.
                        default: {
                                item = null;
                                break;
                            }
                        }
                        // A surviving item is sent to the core first and then recorded per
                        // account, so DeleteAccount can later find and delete it.
                        if (item != null) {
                            TradeAccount.self.AddTradeAlertItem(item);

                            // dict_tradeAlertItem is locked here and in DeleteAccount, so adding
                            // and removing items for an account do not interleave.
                            lock (TradeAccount.dict_tradeAlertItem) {
                                if (!TradeAccount.dict_tradeAlertItem.ContainsKey(account)) {
                                    List<TradeAlertItem> itemList = new List<TradeAlertItem>();
                                    TradeAccount.dict_tradeAlertItem[account] = itemList;
                                }
                                // Items are appended, not replaced, so sending the same key twice
                                // leaves two entries in the account's list.
                                TradeAccount.dict_tradeAlertItem[account].Add(item);
                            }
                        }

                        // The same key is checked again for order-security settings, so one pass
                        // over a key can yield an alert item, a security item, or neither.
                        OrderSecurityItem securityItem = Setting.NewOrderSecurityItem(account, product);
                        securityItem.Action = (int)Define.ACTION.LAST_OR_INSERT;
                        securityItem.UserKey = key;

                        value = 0;
                        // The value is parsed again after the first switch, with the same fallback
                        // to 0.
                        int.TryParse(jobj_setting[key].ToString(), out value);
                        svalue = "";

                        // Only OpenLimit and OcDelayTime produce order-security items; every other
                        // key reaches the default case.
                        switch (key) {
                        case "TradeAlert_OpenLimit": {
                                // OpenLimit is gated by its show-setting flag only on TW; JALRELOR
                                // and other builds always register it.
                                if (Common.version_type == Common.VersionType.TW &&
                                    ShowSetting_TradeAlertOpenLimit != "1") {
                                    securityItem = null;
                                    break;
                                }

                                securityItem.OpenLimit = value;

                                int enable = 0;
                                int.TryParse(jobj_setting["TradeAlert_OpenLimit_Enable"].ToString(), out enable);
                                securityItem.Status = enable;
                                break;
                            }
                        case "TradeAlert_OcDelayTime": {
                                // OcDelayTime is skipped only on TW. JALRELOR builds still
                                // register it.
                                if (Common.version_type == Common.VersionType.TW) {
                                    securityItem = null;
                                    break;
                                }

                                // The delay is sent as the parsed integer, and Status comes from
                                // its "_Enable" key as in the alert cases.
                                securityItem.OcDelayTime = value;

                                int enable = 0;
                                int.TryParse(jobj_setting["TradeAlert_OcDelayTime_Enable"].ToString(), out enable);
                                securityItem.Status = enable;
                                break;
                            }
                        default: {
                                securityItem = null;
                                break;
                            }
                        }
                        // Same register-then-record pattern as the alert items, kept in
                        // Setting.dict_orderSecurityItem under its own lock.
                        if (securityItem != null) {
                            TradeAccount.self.AddOrderSecurity(securityItem);

                            lock (Setting.dict_orderSecurityItem) {
                                if (!Setting.dict_orderSecurityItem.ContainsKey(account)) {
                                    List<OrderSecurityItem> itemList = new List<OrderSecurityItem>();
                                    Setting.dict_orderSecurityItem[account] = itemList;
                                }
                                Setting.dict_orderSecurityItem[account].Add(securityItem);
                            }
                        }
                    }
                }

                // Once the queue is empty, the timer is disposed and cleared so that the next
                // AddSetToTCoreQueue schedules a new drain.
                if (setToTCoreTimer != null) {
                    setToTCoreTimer.Dispose();
                    setToTCoreTimer = null;
                }
            } catch (Exception ex) {
                // Any exception stops this drain. Items still queued stay in setToTCoreQueue and
                // are picked up by the timer that the next AddSetToTCoreQueue creates, because the
                // timer is cleared below.
                Func.SystemLogger(
                    Define.LogStatus.FATAL, this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
                if (setToTCoreTimer != null) {
                    setToTCoreTimer.Dispose();
                    setToTCoreTimer = null;
                }
            }
        }

        /// <summary>
        /// Loads RiskSetting.ini into dict_account_setting2, one dictionary per section, where the
        /// section name is the broker account. It then makes sure the "ALL" section has FUTURE,
        /// OPTION and STOCK price-shift defaults. TW builds skip all of this.
        /// </summary>
        private void ReadINI()
        {
            try {
                if (Common.version_type == Common.VersionType.TW) {
                    return;
                }

                // The path is built by plain concatenation, so Prop.AppRootPath must end with a
                // path separator.
                string iniFileName = Prop.AppRootPath + "RiskSetting.ini";
                if (File.Exists(iniFileName)) {
                    string[] sections = Common.ReadSections(iniFileName);
                    // When the file is missing or has no sections, the loop is skipped and only
                    // the "ALL" defaults below are applied.
                    if (sections != null) {
                        for (int i = 0; i < sections.Length; i++) {
                            string broker_account = sections[i];
                            Dictionary<string, string> dict_setting = new Dictionary<string, string>();

                            string[] key_value_pairs = Common.ReadKeyValuePairs(broker_account, iniFileName);
                            if (key_value_pairs != null) {
                                foreach (string key_value in key_value_pairs) {
                                    Func.SystemLogger(
                                        Define.LogStatus.DEBUG, this, 
                                        "[ReadINI] key_value=" + key_value);

                                    // Only the text between the first and second '=' becomes the
                                    // value, so "a=b=c" stores "b". A line with no '=' throws when
                                    // index 1 is read, and the outer catch then abandons the rest
                                    // of the load, including the defaults.
                                    string[] key_value_array = key_value.Split(new char[] { '=' });
                                    string key = key_value_array[0];
                                    string value = key_value_array[1];

                                    // A key literally named "ALL" is stored under the empty key.
                                    if (key == "ALL") {
                                        key = "";
                                    }
                                    dict_setting[key] = value;
                                }
                                // A section whose pairs come back null gets no entry, so any
                                // earlier entry for that account is left as it was.
                                dict_account_setting2[broker_account] = dict_setting;
                            }
                        }
                    }
                } 

                // Default price-shift settings: both enable flags "1", ratio "50" and tick "10",
                // all stored as strings.
                JObject jobj = new JObject();
                jobj["OrderPriceShift_Enable1"] = "1";
                jobj["OrderPriceShift_Enable2"] = "1";
                jobj["OrderPriceShift_Ratio"] = "50";
                jobj["OrderPriceShift_Tick"] = "10";
                // With no "ALL" section, all three product defaults are created and each is saved
                // through SaveToUserSettingINI.
                if (!dict_account_setting2.ContainsKey("ALL")) {
                    Dictionary<string, string> dict_setting = new Dictionary<string, string>();
                    dict_setting["FUTURE"] = jobj.ToString(Newtonsoft.Json.Formatting.None);
                    dict_setting["OPTION"] = jobj.ToString(Newtonsoft.Json.Formatting.None);
                    dict_setting["STOCK"] = jobj.ToString(Newtonsoft.Json.Formatting.None);
                    dict_account_setting2["ALL"] = dict_setting;
                    SaveToUserSettingINI("ALL", "FUTURE");
                    SaveToUserSettingINI("ALL", "OPTION");
                    SaveToUserSettingINI("ALL", "STOCK");
                } else {
                    // When "ALL" exists, only the missing product keys are filled in; values
                    // already loaded stay in memory.
                    Dictionary<string, string> dict_setting = dict_account_setting2["ALL"];
                    if (!dict_setting.ContainsKey("FUTURE")) {
                        dict_setting["FUTURE"] = jobj.ToString(Newtonsoft.Json.Formatting.None);
                    }
                    if (!dict_setting.ContainsKey("OPTION")) {
                        dict_setting["OPTION"] = jobj.ToString(Newtonsoft.Json.Formatting.None);
                    }
                    if (!dict_setting.ContainsKey("STOCK")) {
                        dict_setting["STOCK"] = jobj.ToString(Newtonsoft.Json.Formatting.None);
                    }
                    dict_account_setting2["ALL"] = dict_setting;
                    // The default JSON is written to the "ALL" section of the file under FUTURE,
                    // Option and STOCK, whatever dict_setting holds, before the per-product saves
                    // run.
                    Util.WriteString("ALL", "FUTURE", jobj.ToString(Newtonsoft.Json.Formatting.None), iniFileName, "utf-8");
                    SaveToUserSettingINI("", "");
                    Util.WriteString("ALL", "Option", jobj.ToString(Newtonsoft.Json.Formatting.None), iniFileName, "utf-8");
                    SaveToUserSettingINI("", "");
                    Util.WriteString("ALL", "STOCK", jobj.ToString(Newtonsoft.Json.Formatting.None), iniFileName, "utf-8");
                    SaveToUserSettingINI("", "");
                    SaveToUserSettingINI("ALL", "FUTURE");
                    SaveToUserSettingINI("ALL", "OPTION");
                    SaveToUserSettingINI("ALL", "STOCK");
                }
            } catch (Exception ex) {
                Func.SystemLogger(
                    Define.LogStatus.FATAL, this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Loads RiskSetting_default.ini into dict_account_setting_default with the same section
        /// and key=value parsing as ReadINI. It has no TW check and adds no "ALL" defaults.
        /// </summary>
        private void ReadDefaultINI()
        {
            try {
                string iniFileName = Prop.AppRootPath + "RiskSetting_default.ini";

                if (File.Exists(iniFileName)) {
                    string[] sections = Common.ReadSections(iniFileName);
                    // A file with no sections returns at once; a missing file skips everything and
                    // leaves the dictionary unchanged.
                    if (sections == null) {
                        return;
                    }

                    for (int i = 0; i < sections.Length; i++) {
                        string broker_account = sections[i];
                        Dictionary<string, string> dict_setting = new Dictionary<string, string>();

                        string[] key_value_pairs = Common.ReadKeyValuePairs(broker_account, iniFileName);
                        if (key_value_pairs != null) {
                            foreach (string key_value in key_value_pairs) {
                                Func.SystemLogger(
                                    Define.LogStatus.DEBUG, this,
                                    "[ReadDefaultINI] key_value=" + key_value);

                                // Same split as ReadINI: the value is the second '='-separated
                                // part, and a line without '=' stops the load through the catch.
                                string[] key_value_array = key_value.Split(new char[] { '=' });
                                string key = key_value_array[0];
                                string value = key_value_array[1];

                                if (key == "ALL") {
                                    key = "";
                                }
                                dict_setting[key] = value;
                            }
                            dict_account_setting_default[broker_account] = dict_setting;
                        }
                    }
                }
            } catch (Exception ex) {
                Func.SystemLogger(
                    Define.LogStatus.FATAL, this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on each Loaded event. It sets whether the place-count and cancel-count rows can be
        /// edited, then calls Reload, but only the first time.
        /// </summary>
        private void RiskSetting_Loaded(object sender, RoutedEventArgs e)
        {
            try {
                // When the global flag EnableRiskSetting is "0", the method returns before any row
                // state is set and before Reload.
                if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false) == "0") {
                    return;
                }

                // API users can always edit the place and cancel counts; for other users the
                // EnablePlaceCancelCountModify flag decides, and it defaults to "1".
                if (MainContent.IsApiUser) {
                    row_place_count_enable.IsEnabled = true;
                    row_place_count.IsEnabled = true;
                    row_cancel_count_enable.IsEnabled = true;
                    row_cancel_count.IsEnabled = true;
                } else {
                    string tmp = Func.GetAppGlobalPermanentData("EnablePlaceCancelCountModify", "1", false);
                    Logger.Debug(this, "[RiskSetting_Loaded] EnablePlaceCancelCountModify=" + tmp);
                    if (tmp == "1") {
                        row_place_count_enable.IsEnabled = true;
                        row_place_count.IsEnabled = true;
                        row_cancel_count_enable.IsEnabled = true;
                        row_cancel_count.IsEnabled = true;
                    } else {
                        row_place_count_enable.IsEnabled = false;
                        row_place_count.IsEnabled = false;
                        row_cancel_count_enable.IsEnabled = false;
                        row_cancel_count.IsEnabled = false;
                    }
                }

                // WPF raises Loaded each time the control re-enters the visual tree, so fistLoaded
                // keeps Reload to the first time only.
                if (fistLoaded) {
                    fistLoaded = false;
                    Reload();
                }
            } catch (Exception ex) {
                Func.SystemLogger(
                    Define.LogStatus.FATAL, this, 
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Each checkbox handler passes the "_Enable" key of its setting to ConfirmChange, the same
        /// key SetToTCore later reads as Status.
        /// </summary>
        private void checkBox_interval_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange("TradeAlert_Interval_Enable");
        }

        private void checkBox_frequency_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange("TradeAlert_Frequency_Enable");
        }

        private void checkBox_trades_alert_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange("TradeAlert_TradesAlert_Enable");
        }

        private void checkBox_trades_block_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange("TradeAlert_TradesBlock_Enable");
        }

        private void checkBox_open_limit_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChange("TradeAlert_OpenLimit_Enable");
        }

        private void checkBox_oc_delay_time_Click(object sender, RoutedEventArgs e)
        {
            // On TW the OC-delay checkbox click is ignored, matching SetToTCore, which drops
            // OcDelayTime on TW.
            if (Common.version_type != Common.VersionType.TW) {
                ConfirmChange("TradeAlert_OcDelayTime_Enable");
            }
        }

        private void CheckBox_maxQty_Click(object sender, RoutedEventArgs e)
        {
            // On TW, MaxQty changes are confirmed only when its show-setting flag is "1", the same
            // rule SetToTCore applies.
            if (Common.version_type != Common.VersionType.TW ||
                 ShowSetting_TradeAlertMaxQty == "1") {
                ConfirmChange("TradeAlert_MaxQty_Enable");
            }
        }

        private void CheckBox_oc_interval_Click(object sender, RoutedEventArgs e)
        {
            // Only TW ignores this click. JALRELOR still confirms it, although SetToTCore drops
            // OCInterval for JALRELOR too.
            if (Common.version_type != Common.VersionType.TW) {
                ConfirmChange("TradeAlert_OCInterval_Enable");
            }
        }

        private void CheckBox_place_count_Click(object sender, RoutedEventArgs e)
        {
            // The same TW-only check as OCInterval, while SetToTCore skips PlaceCount on both TW
            // and JALRELOR.
            if (Common.version_type != Common.VersionType.TW) {
                ConfirmChange("TradeAlert_PlaceCount_Enable");
            }
        }

        private void CheckBox_cancel_count_Click(object sender, RoutedEventArgs e)
        {
            // Matches the PlaceCount handler: ignored on TW only.
            if (Common.version_type != Common.VersionType.TW) {
                ConfirmChange("TradeAlert_CancelCount_Enable");
            }
        }

        /// <summary>
        /// Reshapes the form for the newly selected product, which is held in select_symbol, and
        /// then loads that product's stored values through LoadSetting.
        /// </summary>
        private void listBox_product_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try {
                if (listBox_product.SelectedItem == null) {
                    return;
                }

                // If the item has no Tag, select_symbol keeps its earlier value and the layout
                // below follows that earlier product.
                ListBoxItem select_item = listBox_product.SelectedItem as ListBoxItem;
                if (select_item != null && select_item.Tag != null) {
                    select_symbol = (select_item.Tag).ToString();
                }

                // Outside TW and MCTrader builds, the two price-shift rows are shown (Auto height)
                // only for FUTURE and OPTION and hidden (height 0) otherwise.
                if (!Common.IsTW && Common.version_type != Common.VersionType.MCTrader) {
                    if (select_symbol == "FUTURE" || select_symbol == "OPTION") {
                        row_price_shift1.Height = new GridLength(1, GridUnitType.Auto);
                        row_price_shift2.Height = new GridLength(1, GridUnitType.Auto);
                    } else {
                        row_price_shift1.Height = new GridLength(0);
                        row_price_shift2.Height = new GridLength(0);
                    }
                }

                // "STOCK" and symbols starting with "TC.S." count as stock. Stock hides the
                // open-limit row, steps quantities by 100 and caps MaxQty at 1,000,000; other
                // products step by 1 and allow up to Int32.MaxValue.
                if (select_symbol == "STOCK" || select_symbol.StartsWith("TC.S.")) {
                    text_open_limit.Visibility = Visibility.Collapsed;
                    checkBox_open_limit.Visibility = Visibility.Collapsed;
                    stackPanel_open_limit.Visibility = Visibility.Collapsed;
                    line1.Visibility = Visibility.Collapsed;
                    text_unit2.Text = Func.GetResource("APPM.k3614.2", "").ToString();
                    intUpDown_open_limit.Increment = 100;
                    intUpDown_frequency.Increment = 100;
                    // On TW the MaxQty step is left unchanged, while its maximum is still set.
                    if (Common.version_type != Common.VersionType.TW) {
                        intUpDown_maxQty.Increment = 100;
                    }
                    intUpDown_maxQty.Maximum = 1000000;
                } else {
                    text_open_limit.Visibility = Visibility.Visible;
                    checkBox_open_limit.Visibility = Visibility.Visible;
                    stackPanel_open_limit.Visibility = Visibility.Visible;
                    line1.Visibility = Visibility.Visible;
                    text_unit2.Text = Func.GetResource("APPM.k3614.1", "").ToString();
                    intUpDown_open_limit.Increment = 1;
                    intUpDown_frequency.Increment = 1;
                    if (Common.version_type != Common.VersionType.TW) {
                        intUpDown_maxQty.Increment = 1;
                    }
                    intUpDown_maxQty.Maximum = Int32.MaxValue;
                }

                // This TW block runs after the product block and overrides it. OC-delay is always
                // hidden, and open-limit is visible only when its flag is "1", even for stock
                // products.
                if (Common.version_type == Common.VersionType.TW) {
                    line_oc_delay_time.Visibility = Visibility.Collapsed;
                    title_oc_delay_time.Visibility = Visibility.Collapsed;
                    checkBox_oc_delay_time.Visibility = Visibility.Collapsed;
                    stackPanel_oc_delay_time.Visibility = Visibility.Collapsed;
                    text_open_limit.Visibility = Visibility.Collapsed;
                    checkBox_open_limit.Visibility = Visibility.Collapsed;
                    stackPanel_open_limit.Visibility = Visibility.Collapsed;

                    if (ShowSetting_TradeAlertOpenLimit == "1") {
                        text_open_limit.Visibility = Visibility.Visible;
                        checkBox_open_limit.Visibility = Visibility.Visible;
                        stackPanel_open_limit.Visibility = Visibility.Visible;
                    }
                }

                // LoadSetting runs after the layout is settled, so values are loaded into rows
                // that already have the right visibility and step sizes.
                LoadSetting();
            } catch (Exception ex) {
                Func.SystemLogger(
                    Define.LogStatus.FATAL, this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The message registration is removed only when the garbage collector finalizes the
        /// control, on the finalizer thread, not when the control unloads.
        /// </summary>
        ~RiskSetting()
        {
            Func.UnRegisterMessage(this, "APPM_AddRiskProduct");
        }

        /// <summary>
        /// Removes the selected account: its settings and registrations first, then its combo-box
        /// entry, and finally selects the first remaining entry.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            try {
                // The selected object is kept so that the exact item instance can be removed from
                // Items afterwards.
                object object_selected_item = comboBox_account.SelectedItem;
                ComboBoxItem selected_item = object_selected_item as ComboBoxItem;
                if (selected_item != null) {
                    // The item's Tag holds the account key used by every dictionary and by the INI
                    // section.
                    string key = (selected_item.Tag).ToString();
                    DeleteAccount(key);

                    comboBox_account.Items.Remove(object_selected_item);
                    comboBox_account.SelectedIndex = 0;
                }
            } catch (Exception ex) {
                Func.SystemLogger(
                    Define.LogStatus.FATAL, this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Undoes everything recorded for one account: its place in the alert-account list, its
        /// core alert and order-security registrations, its symbol list, its in-memory settings and
        /// its INI section.
        /// </summary>
        private void DeleteAccount(string broker_acc)
        {
            try {
                // The account is removed from the list, and the remaining accounts are saved back
                // as one comma-joined string.
                lock (TradeAccount.list_tradeAlertAccount) {
                    if (TradeAccount.list_tradeAlertAccount.Contains(broker_acc)) {
                        TradeAccount.list_tradeAlertAccount.Remove(broker_acc);
                        Func.SetAppPermanentData("TradeAlertAccount", string.Join(",", TradeAccount.list_tradeAlertAccount));
                    }
                }

                // Each item that SetToTCore recorded is deleted from the core before the account's
                // list is cleared and its entry dropped.
                lock (TradeAccount.dict_tradeAlertItem) {
                    if (TradeAccount.dict_tradeAlertItem.ContainsKey(broker_acc)) {
                        foreach (TradeAlertItem item in TradeAccount.dict_tradeAlertItem[broker_acc]) {
                            TradeAccount.self.DeleteTradeAlertItem(item);
                        }
                        TradeAccount.dict_tradeAlertItem[broker_acc].Clear();
                        TradeAccount.dict_tradeAlertItem.Remove(broker_acc);
                    }
                }

                // Order-security items are removed the same way, and each AlertID is logged before
                // deletion.
                lock (Setting.dict_orderSecurityItem) {
                    if (Setting.dict_orderSecurityItem.ContainsKey(broker_acc)) {
                        foreach (OrderSecurityItem item in Setting.dict_orderSecurityItem[broker_acc]) {
                            Func.SystemLogger(
                                Define.LogStatus.DEBUG, this,
                                "[DeleteAccount] DeleteOrderSecurity AlertID=" + item.AlertID);
                            TradeAccount.self.DeleteOrderSecurity(item);
                        }
                        Setting.dict_orderSecurityItem[broker_acc].Clear();
                        Setting.dict_orderSecurityItem.Remove(broker_acc);
                    }
                }

                if (TradeAccount.dict_tradeAlertSymbolList.ContainsKey(broker_acc)) {
                    TradeAccount.dict_tradeAlertSymbolList.Remove(broker_acc);
                }

                // The setting entry is removed before AddSetUserConfigQueue is called, so that
                // call sees the account already gone.
                if (dict_account_setting.ContainsKey(broker_acc)) {
                    dict_account_setting.Remove(broker_acc);
                }
                AddSetUserConfigQueue();

                string iniFileName = Prop.AppRootPath + "RiskSetting.ini";
                if (File.Exists(iniFileName)) {
                    // Called with the account as the section and with a null key and value, and
                    // only when the INI file exists.
                    Util.WriteString(broker_acc, null, null, iniFileName, "utf-8");
                }

                // Dictionary.Remove returns false for an absent key, so an account with no loaded
                // INI section does not throw here.
                dict_account_setting2.Remove(broker_acc);
            } catch (Exception ex) {
                Func.SystemLogger(
                    Define.LogStatus.FATAL, this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Hides the hosting window instead of closing it, so the control and its loaded state stay
        /// for the next showing; nothing happens unless the parent is a Window.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try {
                Window window = this.Parent as Window;
                if (window != null) {
                    window.Hide();
                }
            } catch (Exception ex) {
                Func.SystemLogger(
                    Define.LogStatus.FATAL, this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
