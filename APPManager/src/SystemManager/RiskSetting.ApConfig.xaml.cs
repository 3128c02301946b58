/*
 * Keeps per-account, per-symbol risk settings as compact JSON strings in dict_account_setting,
 * keyed by account and then by symbol. RiskSetting_ApConfig_To_Local fills that dictionary from
 * the saved user configuration text, or from the default text when the user text is empty, and
 * then runs CheckDefaultAndUserSetting through the static self instance.
 * RiskSetting_Local_To_ApConfig waits until either the broker flag or the permission flag is set,
 * loads any empty item lists from TCore and, when SyncApConfig is "1" or "2", calls
 * SetTCoreSavedSettingToApConfig. That method merges trade-alert and order-security item values
 * into the stored JSON, queues the result with AddSetUserConfigQueue and saves the product-name
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TCTradeAccountAPILib;
using I4Framework;
using static I4Framework.Define;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Xceed.Wpf.Toolkit;
using TCTradeAdvAPILib;

namespace APPManager.SystemManager
{
    public partial class RiskSetting : UserControl
    {
        /// <summary>
        /// Static instance that the load and sync methods call through. If it is null when they
        /// reach it, the NullReferenceException is caught and logged, and the rest of that method
        /// is skipped.
        /// </summary>
        public static RiskSetting self = null;

        /// <summary> Key:Account , Value: 角色預設值 (從Logon.ini來的) </summary>
        public static Dictionary<string, Dictionary<string, string>> dict_account_setting_default = new Dictionary<string, Dictionary<string, string>>();

        /// <summary> Key:Account , Value: 角色AP configuation值 </summary>
        public static Dictionary<string, Dictionary<string, string>> dict_account_setting = new Dictionary<string, Dictionary<string, string>>();
        public static Dictionary<string, Dictionary<string, string>> dict_account_setting2 = new Dictionary<string, Dictionary<string, string>>();
        private struct myStruct
        {
            public string account;
            public string product;
            public JObject jobj_setting;
        }

        public static string queryName = "RiskSetting";
        public static bool queryUserConfig_ready = false;
        public static bool getDefaultSetting = false;
        public static bool getUserSetting = false;
        /// <summary>
        /// JSON object text whose properties are accounts; each account is an object keyed by
        /// symbol, and each symbol is an object of setting names and values.
        /// RiskSetting_ApConfig_To_Local uses it only when userSettingData is empty.
        /// </summary>
        public static string defaultSettingData = "";
        public static string userSettingData = "";

        public static bool isFirstTimeDefaultUserConfigUpdate = true;
        public static bool isFirstTimeUserConfigUpdate = true;

        /// <summary>
        /// Builds each symbol's JSON by starting from the stored string, then overwriting only the
        /// keys that each item's UserKey covers. Any exception stops the whole pass, so nothing is
        /// queued or saved for that call.
        /// </summary>
        public void SetTCoreSavedSettingToApConfig()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.INFO, this, "[SetTCoreSavedSettingToApConfig] start");
                // Accounts with trade-alert items or order-security items are visited. The key
                // list is copied before the loop begins.
                foreach (string key  in TradeAccount.dict_tradeAlertItem.Keys.Union(Setting.dict_orderSecurityItem.Keys).ToList())
                {
                    // Creates an empty map for accounts seen for the first time, so the later
                    // dict_account_setting[key] lookups cannot throw.
                    if (!dict_account_setting.ContainsKey(key))
                    {
                        Dictionary<string, string> ii = new Dictionary<string, string>();
                        dict_account_setting[key] = ii;
                    }
                    if (TradeAccount.dict_tradeAlertItem.ContainsKey(key))
                    {
                        foreach (TradeAlertItem item in TradeAccount.dict_tradeAlertItem[key])
                        {
                            // jobj is a wrapper with one property named after the symbol. Parsing
                            // the stored string keeps keys written earlier. For example, stored
                            // {"TradeAlert_Interval":"5"} plus a TradesAlert item with Trades 10
                            // keeps "5" and adds "TradeAlert_TradesAlert":"10" and its _Enable
                            // key.
                            JObject jobj = new JObject();
                            Dictionary<string, string> oo = dict_account_setting[key];
                            string  symbol= item.Symbol;
                            if (oo.ContainsKey(symbol))
                            {
                                JObject jobj_old = JsonConvert.DeserializeObject(oo[symbol]) as JObject;
                                jobj[item.Symbol] = jobj_old;
                            }
                            else
                            {
                                JObject jobj_new = new JObject();
                                jobj[symbol] = jobj_new;
                            }
                            //商品名稱
                            try
                            {
                                // A cached non-empty name is used first. Otherwise, symbols
                                // containing ".*" get no lookup, and a non-empty name from TCore
                                // is written and cached. Errors here are swallowed so that a
                                // failed name lookup does not block the settings copy.
                                if (Common.dict_product_name.ContainsKey(symbol) && Common.dict_product_name[symbol]!="")
                                {
                                    jobj[symbol]["Name"] = Common.dict_product_name[symbol];
                                }
                                else
                                {
                                    if (symbol.Contains(".*") == false)
                                    {
                                        string cname = TCoreAPI.Util.GetSymbolName(symbol);
                                        if (cname != "")
                                        {
                                            jobj[symbol]["Name"] = cname;
                                            Common.dict_product_name[symbol] = cname;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            { }
                        // UserKey decides which fields are written. Unlisted keys leave only the
                        // Name update, although the record is still written back below. Every
                        // value is stored as the string form of the item field.
                        switch (item.UserKey)
                        {
                            //◎ 委託張數超警示
                            case "TradeAlert_TradesAlert":
                                jobj[symbol]["TradeAlert_TradesAlert"] = item.Trades.ToString();
                                jobj[symbol]["TradeAlert_TradesAlert_Enable"] = item.Status.ToString();
                                break;

                            //◎ 委託張數超阻擋
                            case "TradeAlert_TradesBlock":
                                jobj[symbol]["TradeAlert_TradesBlock"] = item.Trades.ToString();
                                jobj[symbol]["TradeAlert_TradesBlock_Enable"] = item.Status.ToString();
                                break;

                                // ◎-統計區間內頻率：
                                //◎-連續下單數：(代表組數)
                                //◎-下單間隔：(代表秒)
                                case "TradeAlert_PlaceCount":
                                    // Extend must be JSON holding PlaceCount and PlaceInterval. If
                                    // either is absent, ToString on the null token throws, and the
                                    // outer catch ends the whole method.
                                    JObject jobj_Extend_PlaceCount = JsonConvert.DeserializeObject(item.Extend) as JObject;
                                    jobj[symbol]["TradeAlert_PlaceCount"] = jobj_Extend_PlaceCount["PlaceCount"].ToString();
                                    jobj[symbol]["TradeAlert_PlaceInterval"] = jobj_Extend_PlaceCount["PlaceInterval"].ToString();
                                    jobj[symbol]["TradeAlert_PlaceCount_Enable"] = item.Status.ToString();
                                    break;

                                case "TradeAlert_Interval":
                                    jobj[symbol]["TradeAlert_Interval"] = item.Interval.ToString();
                                    jobj[symbol]["TradeAlert_Interval_Enable"] = item.Status.ToString();
                                    break;

                                case "TradeAlert_Frequency":
                                    jobj[symbol]["TradeAlert_Frequency"] = item.Frequency.ToString();
                                    jobj[symbol]["TradeAlert_Frequency_Enable"] = item.Status.ToString();
                                    break;

                                case "TradeAlert_MaxQty":
                                    // The limit comes from the MaxQty property inside Extend, not
                                    // from an item field.
                                    JObject jobj_Extend_MaxQty = JsonConvert.DeserializeObject(item.Extend) as JObject;
                                    jobj[symbol]["TradeAlert_MaxQty"] = jobj_Extend_MaxQty["MaxQty"].ToString();
                                    jobj[symbol]["TradeAlert_MaxQty_Enable"] = item.Status.ToString();
                                    break;

                                case "TradeAlert_CancelCount":
                                    // CancelCount and CancelInterval are both read from Extend,
                                    // the same way as the PlaceCount pair.
                                    JObject jobj_Extend_CancelCount = JsonConvert.DeserializeObject(item.Extend) as JObject;
                                    jobj[symbol]["TradeAlert_CancelCount"] = jobj_Extend_CancelCount["CancelCount"].ToString();
                                    jobj[symbol]["TradeAlert_CancelInterval"] = jobj_Extend_CancelCount["CancelInterval"].ToString();
                                    jobj[symbol]["TradeAlert_CancelCount_Enable"] = item.Status.ToString();
                                    break;

                                case "TradeAlert_OCInterval":
                                    JObject jobj_Extend_OCInterval = JsonConvert.DeserializeObject(item.Extend) as JObject;
                                    jobj[symbol]["TradeAlert_OCInterval"] = ((JObject)jobj_Extend_OCInterval)["OCInterval"].ToString();
                                    jobj[symbol]["TradeAlert_OCInterval_Enable"] = item.Status.ToString();
                                    break;

                            } //switch
                            // Written back as compact JSON. oo is the same dictionary object that
                            // is held in dict_account_setting, so the reassignment below changes
                            // nothing.
                            oo[symbol] = jobj[symbol].ToString(Formatting.None);
                            dict_account_setting[key] = oo;
                        }//TradeAlertItem
                    }//if (TradeAccount.dict_tradeAlertItem.ContainsKey(key))

                    // Runs after the trade-alert pass for the same account and re-reads the stored
                    // string, so order-security keys are merged on top of the trade-alert keys for
                    // a shared symbol.
                    if (Setting.dict_orderSecurityItem.ContainsKey(key))
                    {
                        foreach (OrderSecurityItem item in Setting.dict_orderSecurityItem[key])
                        {
                            JObject jobj = new JObject();
                            Dictionary<string, string> oo = dict_account_setting[key];
                            string symbol = item.Symbol;
                            if (oo.ContainsKey(symbol))
                            {
                                JObject jobj_old = JsonConvert.DeserializeObject(oo[symbol]) as JObject;
                                jobj[symbol] = jobj_old;
                            }
                            else
                            {
                                JObject jobj_new = new JObject();
                                jobj[symbol] = jobj_new;
                            }
                            //商品名稱
                            try
                            {
                                if (Common.dict_product_name.ContainsKey(symbol) && Common.dict_product_name[symbol]!="")
                                {
                                    jobj[symbol]["Name"] = Common.dict_product_name[symbol];
                                }
                                else
                                {
                                    if (symbol.Contains(".*") == false)
                                    {
                                        string cname = TCoreAPI.Util.GetSymbolName(symbol);
                                        if (cname != "")
                                        {
                                            jobj[symbol]["Name"] = cname;
                                            Common.dict_product_name[symbol] = cname;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            { }
                            // Only OpenLimit and OcDelayTime are copied from order-security items.
                            // Other UserKey values add only the Name.
                            switch (item.UserKey)
                            {
                                // ◎委託口數上限
                                case "TradeAlert_OpenLimit":
                                    jobj[symbol]["TradeAlert_OpenLimit"] = item.OpenLimit.ToString();
                                    jobj[symbol]["TradeAlert_OpenLimit_Enable"] = item.Status.ToString();
                                    break;

                                // ◎區間內重複下令有效秒數：(報單的時候，超過此秒數設定，會跳出警示)
                                case "TradeAlert_OcDelayTime":
                                    jobj[symbol]["TradeAlert_OcDelayTime"] = item.OcDelayTime.ToString();
                                    jobj[symbol]["TradeAlert_OcDelayTime_Enable"] = item.Status.ToString();
                                    break;
                            }
                            oo[symbol] = jobj[symbol].ToString(Formatting.None);
                            dict_account_setting[key] = oo;
                        }//setting
                    }//if (Setting.dict_orderSecurityItem.ContainsKey(key))
                }//foreach
                // Queued once, after every account has been merged.
                AddSetUserConfigQueue();

                Common.SaveProductName("", "");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);

            }
        }

        /// <summary>
        /// Rebuilds dict_account_setting from configuration text, and only after clearing it.
        /// dict_account_setting_default is also cleared but is not refilled here.
        /// </summary>
        public void RiskSetting_ApConfig_To_Local()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.INFO, this, "[RiskSetting_ApConfig_To_Local] start");
                dict_account_setting.Clear();
                dict_account_setting_default.Clear();
                // Both the initial value and the first branch take the user text, so the default
                // text is used only when the user text is exactly empty.
                string setData = RiskSetting.userSettingData;
                if (RiskSetting.userSettingData != "")
                {
                    setData = RiskSetting.userSettingData;
                }
                else
                {
                    setData = RiskSetting.defaultSettingData;//default
                }
                JObject jobj = JsonConvert.DeserializeObject(setData) as JObject;
                // Returns when the text does not yield a JSON object, which also skips
                // CheckDefaultAndUserSetting and leaves fistLoaded unchanged. Malformed JSON
                // throws instead, and the exception is logged by the catch.
                if (jobj == null)
                {
                    return;
                }
                // The property names are copied to a list before the loop.
                foreach (string account in jobj.Properties().Select(p => p.Name).ToList())
                {
                    Dictionary<string, string> ii = null;
                    if (dict_account_setting.ContainsKey(account))
                    {
                        ii = dict_account_setting[account];
                    }
                    else
                    {
                        ii = new Dictionary<string, string>();
                        dict_account_setting[account] = ii;
                    }
                    // If an account's value is not an object, jobj1 is null and the next line
                    // throws, which ends the whole load.
                    JObject jobj1 = jobj[account] as JObject;
                    foreach (string symbol in jobj1.Properties().Select(p => p.Name).ToList())
                    {
                        JObject jobj2 = jobj1[symbol] as JObject;
                        //commProdName_local
                        if (((JObject)jobj2)["Name"] != null)
                        {
                            string name = ((JObject)jobj2)["Name"].ToString();
                            Common.dict_product_name[symbol] = name;
                        }
                        // The merge path keeps existing keys and overwrites matching ones, turning
                        // each new value into a string. For example, {"A":"1","B":"2"} merged with
                        // {"B":3} gives {"A":"1","B":"3"}. The else path keeps the original token
                        // types.
                        if (ii.ContainsKey(symbol))
                        {
                            JObject combine = JsonConvert.DeserializeObject(ii[symbol]) as JObject;
                            foreach (string key in jobj2.Properties().Select(p => p.Name).ToList())
                            {
                                combine[key] = jobj2[key].ToString();
                            }
                            string value_new = ((JToken)combine).ToString(Formatting.None);
                            ii[symbol] = value_new;
                        }
                        else
                        {
                            string value = ((JToken)jobj2).ToString(Formatting.None);
                            ii[symbol] = value;
                        }
                    }//商品
                }//account
                // Runs only after every account has been parsed without an exception.
                self.CheckDefaultAndUserSetting(true);
                self.fistLoaded = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Entry point for pushing TCore-held risk items into the configuration. It does nothing
        /// until the broker or permission command message has arrived.
        /// </summary>
        public void RiskSetting_Local_To_ApConfig()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.INFO, this, "[RiskSetting_Local_To_ApConfig] start");
                if (TradeAccount.is_COMMAND_MSG_BROKER_READY || Setting.is_COMMAND_MSG_PERMISSION_READY)
                {
                    // Fetches only when the list is empty, so an already-loaded list is not
                    // reloaded. A fetch is tied to its own ready flag.
                    if (TradeAccount.is_COMMAND_MSG_BROKER_READY && TradeAccount.dict_tradeAlertItem.Count == 0)
                    {
                        TradeAccount.self.GetTradeAlertSettingFromTCore();
                    }
                    if (Setting.is_COMMAND_MSG_PERMISSION_READY && Setting.dict_orderSecurityItem.Count == 0)
                    {
                        Setting.GetOrderSecuritySettingFromTCore();
                    }
                    // The SyncApConfig value in user_setting takes priority. When it is empty, the
                    // global permanent value is used, with "0" as its default.
                    string status = TCoreAPI.Util.ReadString("AppManager", "SyncApConfig", null, user_setting);
                    if (string.IsNullOrEmpty(status) == true)
                    {
                        status = Func.GetAppGlobalPermanentData("SyncApConfig", "0");
                    }
                    // Only "1" and "2" start the copy. "0" or any other value leaves the
                    // configuration untouched.
                    if (status == "1" || status == "2")
                    {
                        self.SetTCoreSavedSettingToApConfig();
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
