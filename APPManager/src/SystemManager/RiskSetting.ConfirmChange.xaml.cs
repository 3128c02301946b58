/*
 * Applies one edited risk setting for the currently selected broker account and symbol. It first
 * registers the symbol in TradeAccount's alert symbol lists and makes sure the per-account alert
 * and order-security containers exist. Next it loads the stored JSON for that account and symbol.
 * The branch matching value_key reads its spin box and check box, pushes the values to
 * TradeAccount.self and writes them into the JSON. The JSON is then stored back in
 * dict_account_setting and AddSetUserConfigQueue is called. The method relies on select_broker_acc
 * and select_symbol being set before it runs, and it logs any exception instead of rethrowing it.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using TCoreAPI;
using TCTradeAccountAPILib;
using TCTradeAdvAPILib;

namespace APPManager.SystemManager
{
    /// <summary>
    /// RiskSetting.xaml 的互動邏輯
    /// </summary>
    public partial class RiskSetting : UserControl
    {
        /// <summary>
        /// value_key names the field that changed, either a setting key or its "_Enable" twin. Both
        /// lead to the same branch, so the value and its enable flag are always saved together.
        /// </summary>
        private void ConfirmChange(string value_key)
        {
            try
            {
                // The stored flag defaults to "1", so only an explicit "0" turns the method off.
                // In that case nothing is registered, pushed or stored.
                if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false) == "0")
                    return;

                // Symbol registration is skipped when select_symbol is empty, but the
                // account-level steps below still run.
                if (select_symbol != "")
                {
                    // An account already in list_tradeAlertAccount gets its own symbol list. Any
                    // other account, including "ALL", has its symbol filed under the shared "ALL"
                    // key. The account is only added to list_tradeAlertAccount further down, so
                    // this check sees the list as it was before this call.
                    if (TradeAccount.list_tradeAlertAccount.Contains(select_broker_acc))
                    {
                        // The empty list is created on first use so that the Contains and Add
                        // calls below can index the dictionary without a KeyNotFoundException.
                        if (!TradeAccount.dict_tradeAlertSymbolList.ContainsKey(select_broker_acc))
                        {
                            List<string> list_tmp = new List<string>();
                            TradeAccount.dict_tradeAlertSymbolList[select_broker_acc] = list_tmp;
                        }
                        // The Contains check keeps each symbol at most once per key, even when the
                        // same field is confirmed many times.
                        if (!TradeAccount.dict_tradeAlertSymbolList[select_broker_acc].Contains(select_symbol))
                        {
                            TradeAccount.dict_tradeAlertSymbolList[select_broker_acc].Add(select_symbol);
                        }
                    }
                    else
                    {
                        if (!TradeAccount.dict_tradeAlertSymbolList.ContainsKey("ALL"))
                        {
                            List<string> list_tmp = new List<string>();
                            TradeAccount.dict_tradeAlertSymbolList["ALL"] = list_tmp;
                        }
                        if (!TradeAccount.dict_tradeAlertSymbolList["ALL"].Contains(select_symbol))
                        {
                            TradeAccount.dict_tradeAlertSymbolList["ALL"].Add(select_symbol);
                        }
                    }
                }

                // "ALL" is a pseudo-account. It never enters the alert account list and never gets
                // its own item containers.
                if (select_broker_acc != "ALL")
                {
                    lock (TradeAccount.list_tradeAlertAccount)
                    {
                        if (!TradeAccount.list_tradeAlertAccount.Contains(select_broker_acc))
                        {
                            TradeAccount.list_tradeAlertAccount.Add(select_broker_acc);
                            // The comma-joined account list is persisted only when an account is
                            // newly added, so repeated edits for a known account do not rewrite
                            // it.
                            Func.SetAppPermanentData("TradeAlertAccount", string.Join(",", TradeAccount.list_tradeAlertAccount));
                        }
                    }
                    // Empty per-account lists are created here so that the later Modify calls on
                    // TradeAccount.self find an entry for this account.
                    lock (TradeAccount.dict_tradeAlertItem)
                    {
                        if (!TradeAccount.dict_tradeAlertItem.ContainsKey(select_broker_acc))
                        {
                            List<TradeAlertItem> list_tmp = new List<TradeAlertItem>();
                            TradeAccount.dict_tradeAlertItem[select_broker_acc] = list_tmp;
                        }
                    }
                    lock (Setting.dict_orderSecurityItem)
                    {
                        if (!Setting.dict_orderSecurityItem.ContainsKey(select_broker_acc))
                        {
                            List<OrderSecurityItem> list_tmp = new List<OrderSecurityItem>();
                            Setting.dict_orderSecurityItem[select_broker_acc] = list_tmp;
                        }
                    }
                }

                // Any previously stored settings for this account and symbol are loaded so that a
                // single-field edit keeps the other keys. For example, a stored
                // {"TradeAlert_MaxQty":"10"} keeps MaxQty when only the interval changes.
                JObject joTemp = null;
                if (dict_account_setting.ContainsKey(select_broker_acc))
                {
                    if (dict_account_setting[select_broker_acc].ContainsKey(select_symbol))
                    {
                        // The "as JObject" cast yields null when the stored text is not a JSON
                        // object, and that case falls back to an empty object below.
                        joTemp = JsonConvert.DeserializeObject(dict_account_setting[select_broker_acc][select_symbol]) as JObject;
                    }
                }
                else
                {
                    // The inner dictionary is created for an unseen account so that the final
                    // assignment can index it safely.
                    dict_account_setting[select_broker_acc] = new Dictionary<string, string>();
                }
                if (joTemp == null)
                    joTemp = new JObject();

                // The display name is refreshed from Common.dict_product_name on every save. It is
                // written only when the symbol is found in that map.
                if (Common.dict_product_name.ContainsKey(select_symbol))
                {
                    string _jsym = Common.dict_product_name[select_symbol];
                    joTemp["Name"] = _jsym;
                }

                // An unmatched value_key changes no setting, but the JSON, including the refreshed
                // Name, is still stored and the queue call still runs.
                switch (value_key)
                {
                    case "TradeAlert_Interval":
                    case "TradeAlert_Interval_Enable":
                        // Interval settings are applied only when the system name starts with
                        // "JALRELOR" or the version type is JALRELOR or TW. Otherwise this branch
                        // writes nothing.
                        if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR || Common.version_type == Common.VersionType.TW)
                        {
                            int interval = (int)intUpDown_interval.Value;
                            string tmp = "";
                            int enable = checkBox_interval.IsChecked == true ? 1 : 0;
                            // For this item the limit goes in the integer argument and the string
                            // argument is left empty.
                            TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, interval, tmp, enable, "TradeAlert_Interval", select_symbol);

                            joTemp["TradeAlert_Interval"] = interval.ToString();
                            joTemp["TradeAlert_Interval_Enable"] = enable.ToString();
                        }
                        break;
                    case "TradeAlert_Frequency":
                    case "TradeAlert_Frequency_Enable":
                        if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR || Common.version_type == Common.VersionType.TW)
                        {
                            int n_tmp = 0;
                            // Frequency is sent as text in the form "N/1000", so a spin value of 5
                            // becomes "5/1000". The integer argument is then passed as 0.
                            string s_tmp = (int)intUpDown_frequency.Value + "/1000";
                            int enable = checkBox_frequency.IsChecked == true ? 1 : 0;
                            TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, n_tmp, s_tmp, enable, "TradeAlert_Frequency", select_symbol);

                            joTemp["TradeAlert_Frequency"] = s_tmp;
                            joTemp["TradeAlert_Frequency_Enable"] = enable.ToString();
                        }
                        break;
                    case "TradeAlert_TradesAlert":
                    case "TradeAlert_TradesAlert_Enable":
                        // The TW version shows this item only when its ShowSetting flag is "1".
                        // Every other version always applies it.
                        if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertTradesAlert == "1")
                        {
                            int maxQty = (int)intUpDown_trades_alert.Value;
                            string tmp = "";
                            int enable = checkBox_trades_alert.IsChecked == true ? 1 : 0;
                            TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, maxQty, tmp, enable, "TradeAlert_TradesAlert", select_symbol);

                            joTemp["TradeAlert_TradesAlert"] = maxQty.ToString();
                            joTemp["TradeAlert_TradesAlert_Enable"] = enable.ToString();
                        }
                        break;
                    case "TradeAlert_TradesBlock":
                    case "TradeAlert_TradesBlock_Enable":
                        if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertTradesBlock == "1")
                        {
                            int maxQty = (int)intUpDown_trades_block.Value;
                            string tmp = "";
                            int enable = checkBox_trades_block.IsChecked == true ? 1 : 0;
                            TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, maxQty, tmp, enable, "TradeAlert_TradesBlock", select_symbol);

                            joTemp["TradeAlert_TradesBlock"] = maxQty.ToString();
                            joTemp["TradeAlert_TradesBlock_Enable"] = enable.ToString();
                        }
                        break;

                    // Open-limit and the open/close delay go through ModifyOrderSecurityItem,
                    // which pairs with Setting.dict_orderSecurityItem. The other items go through
                    // ModifyTradeAlertItem.
                    case "TradeAlert_OpenLimit":
                    case "TradeAlert_OpenLimit_Enable":
                        if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertOpenLimit == "1")
                        {
                            int openLimit = (int)intUpDown_open_limit.Value;
                            string tmp = "";
                            int enable = checkBox_open_limit.IsChecked == true ? 1 : 0;
                            TradeAccount.self.ModifyOrderSecurityItem(select_broker_acc, openLimit, tmp, enable, "TradeAlert_OpenLimit", select_symbol);

                            joTemp["TradeAlert_OpenLimit"] = openLimit.ToString();
                            joTemp["TradeAlert_OpenLimit_Enable"] = enable.ToString();
                        }
                        break;
                    case "TradeAlert_OcDelayTime":
                    case "TradeAlert_OcDelayTime_Enable":
                        // The delay item has no ShowSetting override, so it is never applied in
                        // the TW version. The same is true of OCInterval, PlaceCount and
                        // CancelCount below.
                        if (Common.version_type != Common.VersionType.TW)
                        {
                            int delay_time = (int)intUpDown_oc_delay_time.Value;
                            string tmp = "";
                            int enable = checkBox_oc_delay_time.IsChecked == true ? 1 : 0;
                            TradeAccount.self.ModifyOrderSecurityItem(select_broker_acc, delay_time, tmp, enable, "TradeAlert_OcDelayTime", select_symbol);

                            joTemp["TradeAlert_OcDelayTime"] = delay_time.ToString();
                            joTemp["TradeAlert_OcDelayTime_Enable"] = enable.ToString();
                        }
                        break;
                    case "TradeAlert_MaxQty":
                    case "TradeAlert_MaxQty_Enable":
                        if (Common.version_type != Common.VersionType.TW || ShowSetting_TradeAlertMaxQty == "1")
                        {
                            int maxQty = (int)intUpDown_maxQty.Value;
                            string tmp = "";
                            int enable = checkBox_maxQty.IsChecked == true ? 1 : 0;
                            TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, maxQty, tmp, enable, "TradeAlert_MaxQty", select_symbol);

                            joTemp["TradeAlert_MaxQty"] = maxQty.ToString();
                            joTemp["TradeAlert_MaxQty_Enable"] = enable.ToString();
                        }
                        break;
                    case "TradeAlert_OCInterval":
                    case "TradeAlert_OCInterval_Enable":
                        if (Common.version_type != Common.VersionType.TW)
                        {
                            int interval = (int)intUpDown_oc_interval.Value;
                            string tmp = "";
                            int enable = checkBox_oc_interval.IsChecked == true ? 1 : 0;
                            TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, interval, tmp, enable, "TradeAlert_OCInterval", select_symbol);

                            joTemp["TradeAlert_OCInterval"] = interval.ToString();
                            joTemp["TradeAlert_OCInterval_Enable"] = enable.ToString();
                        }
                        break;
                    case "TradeAlert_PlaceCount":
                    case "TradeAlert_PlaceCount_Enable":
                        if (Common.version_type != Common.VersionType.TW)
                        {
                            int maxCount = (int)intUpDown_place_count.Value;
                            // The interval spin value is multiplied by 1000 and sent as text
                            // alongside the count. For example, 3 becomes "3000". It is also
                            // stored under its own TradeAlert_PlaceInterval key.
                            string interval = ((int)intUpDown_place_interval.Value * 1000).ToString();
                            int enable = checkBox_place_count.IsChecked == true ? 1 : 0;
                            TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, maxCount, interval, enable, "TradeAlert_PlaceCount", select_symbol);

                            joTemp["TradeAlert_PlaceCount"] = maxCount.ToString();
                            joTemp["TradeAlert_PlaceInterval"] = interval;
                            joTemp["TradeAlert_PlaceCount_Enable"] = enable.ToString();
                        }
                        break;
                    case "TradeAlert_CancelCount":
                    case "TradeAlert_CancelCount_Enable":
                        if (Common.version_type != Common.VersionType.TW)
                        {
                            int maxCount = (int)intUpDown_cancel_count.Value;
                            // This mirrors the PlaceCount branch: the cancel interval is also
                            // scaled by 1000 and stored under TradeAlert_CancelInterval.
                            string interval = ((int)intUpDown_cancel_interval.Value * 1000).ToString();
                            int enable = checkBox_cancel_count.IsChecked == true ? 1 : 0;
                            TradeAccount.self.ModifyTradeAlertItem(select_broker_acc, maxCount, interval, enable, "TradeAlert_CancelCount", select_symbol);

                            joTemp["TradeAlert_CancelCount"] = maxCount.ToString();
                            joTemp["TradeAlert_CancelInterval"] = interval;
                            joTemp["TradeAlert_CancelCount_Enable"] = enable.ToString();
                        }
                        break;
                }
                // The JSON is saved in compact form and replaces any earlier text for this account
                // and symbol. When no symbol is selected, it is saved under the empty-string key.
                dict_account_setting[select_broker_acc][select_symbol] = joTemp.ToString(Formatting.None);
                // AddSetUserConfigQueue runs after the local dictionary is updated, so whatever it
                // reads from dict_account_setting already includes this change.
                AddSetUserConfigQueue();
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[] { e.Message + System.Environment.NewLine + e.StackTrace });
            }
        }
    }
}
