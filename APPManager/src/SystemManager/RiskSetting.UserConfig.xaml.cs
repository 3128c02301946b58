/*
 * Keeps per-account risk and trade-alert settings in step with the quote service and pushes them
 * to the trading core. QuoteAPI_OnUserConfigUpdate receives messages with fun code 2 (defaults)
 * and fun code 1 (user values). ReadDefaultConfig loads the defaults, ReadUserConfig merges user
 * values over them in dict_account_setting, and CheckDefaultAndUserSetting clears the current
 * alert state and queues every merged product through AddSetToTCoreQueue. That push needs both the
 * getDefaultSetting and getUserSetting flags, so the defaults are expected to arrive first. In the
 * other direction, SaveToUserSettingINI writes panel edits to RiskSetting.ini.
 * AddSetUserConfigQueue arms a one-second timer whose SetUserConfig uploads the merged map back to
 * the service.
 */
using I4Framework;
using LogStatus = I4Framework.Define.LogStatus;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;
using TCTradeAccountAPILib;

namespace APPManager.SystemManager
{

    /// <summary>
    /// RiskSetting.xaml 的互動邏輯
    /// </summary>
    public partial class RiskSetting : UserControl
    {
        #region Function

        /// <summary>
        /// Has two modes. When both account and symbol are given, it writes the JSON string already
        /// stored for that pair, unchanged, to RiskSetting.ini. The INI section is the account and
        /// the key is the symbol. Otherwise it copies the order price shift controls into the JSON
        /// of select_broker_acc and select_symbol, then stores and writes that. It works only on
        /// dict_account_setting2, not on the merged map that the service sync uses.
        /// </summary>
        void SaveToUserSettingINI(string account = "", string symbol = "")
        {
            try
            {
                // In the TW version it returns before anything else, so neither the map nor the
                // INI file changes.
                if (Common.version_type == Common.VersionType.TW) return;
                // No separator is inserted, so the file name is appended directly to whatever
                // AppRootPath ends with.
                string ini_path = Prop.AppRootPath + @"RiskSetting.ini";
                if (!string.IsNullOrEmpty(account) && !string.IsNullOrEmpty(symbol))
                {
                    // Indexing throws if the account or symbol is missing; the catch below logs it
                    // and nothing is written.
                    string setting = dict_account_setting2[account][symbol];
                    TCoreAPI.Util.WriteString(account, symbol, setting, ini_path, "utf-8");
                }
                else
                {
                    // Without a selected account there is no INI section to write to, so nothing
                    // is saved.
                    if (string.IsNullOrEmpty(select_broker_acc)) return;

                    string _account = select_broker_acc;
                    // An account without its own entry reads the "ALL" entry as its template. The
                    // control values are layered over those shared values, and the result is
                    // stored under the account itself further down.
                    if (!dict_account_setting2.ContainsKey(_account)) _account = "ALL";
                    // The "as JObject" gives null when the stored text is not a JSON object. The
                    // indexer writes below then throw, and the catch logs the error.
                    JObject json = JsonConvert.DeserializeObject(dict_account_setting2[_account][select_symbol]) as JObject;

                    #region Order Price Shift
                    // IsChecked is a nullable bool and only true counts, so both an unchecked and
                    // an indeterminate box store "0".
                    if (this.checkBox_OrderPriceShift_Enable1_Buy.IsChecked == true)
                    {
                        json["OrderPriceShift_Enable1_Buy"] = "1";
                    }
                    else
                    {
                        json["OrderPriceShift_Enable1_Buy"] = "0";
                    }
                    if (this.checkBox_OrderPriceShift_Enable1_Sell.IsChecked == true)
                    {
                        json["OrderPriceShift_Enable1_Sell"] = "1";
                    }
                    else
                    {
                        json["OrderPriceShift_Enable1_Sell"] = "0";
                    }
                    if (this.checkBox_OrderPriceShift_Enable2.IsChecked == true)
                    {
                        json["OrderPriceShift_Enable2"] = "1";
                    }
                    else
                    {
                        json["OrderPriceShift_Enable2"] = "0";
                    }
                    // The up-down values are stored as strings, in the same style as the "1"/"0"
                    // flags above.
                    json["OrderPriceShift_Ratio_Buy"] = this.intUpDown_OrderPriceShift_Ratio_Buy.Value.ToString();
                    json["OrderPriceShift_Ratio_Sell"] = this.intUpDown_OrderPriceShift_Ratio_Sell.Value.ToString();
                    json["OrderPriceShift_Tick"] = this.intUpDown_OrderPriceShift_Tick.Value.ToString();
                    #endregion

                    // On the first save for an account that only had the "ALL" template, it gives
                    // the account its own FUTURE, OPTION and STOCK entries copied from "ALL".
                    // Those entries are written to the INI, so the section is complete before the
                    // edited symbol overwrites one of them. If "ALL" lacks any of the three keys,
                    // this throws and is logged.
                    if (!dict_account_setting2.ContainsKey(select_broker_acc))
                    {
                        dict_account_setting2[select_broker_acc] = new Dictionary<string, string>();
                        dict_account_setting2[select_broker_acc]["FUTURE"] = dict_account_setting2["ALL"]["FUTURE"];
                        dict_account_setting2[select_broker_acc]["OPTION"] = dict_account_setting2["ALL"]["OPTION"];
                        dict_account_setting2[select_broker_acc]["STOCK"] = dict_account_setting2["ALL"]["STOCK"];
                        TCoreAPI.Util.WriteString(select_broker_acc, "FUTURE", dict_account_setting2[select_broker_acc]["FUTURE"], ini_path, "utf-8");
                        TCoreAPI.Util.WriteString(select_broker_acc, "OPTION", dict_account_setting2[select_broker_acc]["OPTION"], ini_path, "utf-8");
                        TCoreAPI.Util.WriteString(select_broker_acc, "STOCK", dict_account_setting2[select_broker_acc]["STOCK"], ini_path, "utf-8");
                    }

                    // Only the selected symbol is replaced. If that symbol is FUTURE, OPTION or
                    // STOCK, it overwrites the copy made just above.
                    dict_account_setting2[select_broker_acc][select_symbol] = json.ToString(Formatting.None);
                    TCoreAPI.Util.WriteString(select_broker_acc, select_symbol, json.ToString(Formatting.None), ini_path, "utf-8");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Each call starts its own background thread and does not wait for it. The work depends on
        /// the version. COMMON only asks for the defaults. TW only queues an upload. Every other
        /// version subscribes to the channels and asks for the user values.
        /// </summary>
        public void QueryUserConfig()
        {
            var _Thread = new Thread(() =>
            {
                #region
                if (Common.version_type == Common.VersionType.COMMON)
                {
                    // Fun code 2 carries the defaults and fun code 1 the user values, matching the
                    // split[0] dispatch in QuoteAPI_OnUserConfigUpdate.
                    string defaultConfig_funCode = "2";
                    Func.SystemLogger(LogStatus.DEBUG, this, $"[QueryUserConfig]");

                    // The flag is cleared by the first default message. After that, COMMON calls
                    // send nothing, and the user channel is subscribed from that handler instead.
                    if (isFirstTimeDefaultUserConfigUpdate)
                    {
                        MainContent.QuoteAPI.QueryUserConfig(queryName, Convert.ToInt16(defaultConfig_funCode));
                        Func.SystemLogger(LogStatus.DEBUG, this, $"[QueryUserConfig] QueryUserConfig {queryName} {Convert.ToInt16(defaultConfig_funCode)}");
                    }
                }
                else
                {
                    if (Common.version_type == Common.VersionType.TW)
                    {
                        // TW does no subscribe and no query; it only asks for the current settings
                        // to be uploaded.
                        AddSetUserConfigQueue();
                        return;
                    }

                    string defaultConfig_funCode = "2";
                    // The user channel is subscribed here only when IsRD is true. The query for
                    // fun code 1 further down is sent either way.
                    int userConfig_funCode = Debugs.Instance.IsRD() ? 1 : 0;
                    Func.SystemLogger(LogStatus.DEBUG, this, $"[QueryUserConfig]");
                    // list_subUserConfig_funCode records which channels are already subscribed, so
                    // repeated calls do not subscribe a second time.
                    if (!list_subUserConfig_funCode.Contains(Convert.ToInt16(defaultConfig_funCode)))
                    {
                        list_subUserConfig_funCode.Add(Convert.ToInt16(defaultConfig_funCode));
                        MainContent.QuoteAPI.SubUserConfig(queryName, Convert.ToInt16(defaultConfig_funCode));
                        Func.SystemLogger(LogStatus.DEBUG, this, $"[QueryUserConfig] SubUserConfig {queryName} {Convert.ToInt16(defaultConfig_funCode)}");
                    }
                    if (userConfig_funCode == 1 && !list_subUserConfig_funCode.Contains(1))
                    {
                        int _userConfig_funCode = 1;
                        list_subUserConfig_funCode.Add(_userConfig_funCode);
                        MainContent.QuoteAPI.SubUserConfig(queryName, _userConfig_funCode);
                        Func.SystemLogger(LogStatus.DEBUG, this, $"[QueryUserConfig] SubUserConfig {queryName} {1}");
                    }
                    // This user-value query runs on every call in these versions, whatever the
                    // subscriptions are.
                    MainContent.QuoteAPI.QueryUserConfig(queryName, 1);
                    Func.SystemLogger(LogStatus.DEBUG, this, $"[QueryUserConfig] QueryUserConfig {queryName} 1");
                }
                #endregion
            });
            _Thread.Start();
        }
        /// <summary>
        /// Reads SyncApConfig from the AppManager section of user_setting. When that is empty, it
        /// falls back to global data, with "0" as the default. Only "1" or "2" queue an upload.
        /// Calls within the same second each add a marker but share one pending timer. The upload
        /// therefore runs once, about 1000 ms after the first call.
        /// </summary>
        void AddSetUserConfigQueue()
        {
            try
            {
                string SyncApConfig = Util.ReadString("AppManager", "SyncApConfig", null, user_setting, encode: "utf-8", size: 1024);
                if (string.IsNullOrEmpty(SyncApConfig)) SyncApConfig = Func.GetAppGlobalPermanentData("SyncApConfig", "0");
                Func.SystemLogger(LogStatus.DEBUG, this, $"[AddSetUserConfigQueue] SyncApConfig={SyncApConfig}");
                if (SyncApConfig == "1" || SyncApConfig == "2")
                {
                    saveQueue.Enqueue("save_setting");
                    // The period 0 makes the timer fire once. SetUserConfig disposes it and sets
                    // it to null, so the next request arms a fresh one.
                    if (saveTimer == null) saveTimer = new Timer(SetUserConfig, null, 1000, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Runs as the timer callback. It disposes the timer first so that a later
        /// AddSetUserConfigQueue can arm a new one.
        /// </summary>
        void SetUserConfig(object state)
        {
            try
            {
                if (saveTimer != null)
                {
                    saveTimer.Dispose();
                    saveTimer = null;
                }
                // When EnableRiskSetting is "0", it returns before the queue is drained. The
                // markers stay queued and are consumed by the next timer run.
                if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1") == "0")
                {
                    return;
                }
                if (saveQueue.Count > 0)
                {
                    // Draining every marker turns any number of queued requests into this single
                    // upload.
                    string trash; while (saveQueue.TryDequeue(out trash)) { }
                }
                else
                {
                    return;
                }
                // The JSON is built and sent on a separate thread, so the timer callback returns
                // at once.
                Thread mThread = new Thread(() =>
                {
                    try
                    {
                        // Builds {account: {product: object}} from the merged
                        // dict_account_setting. Each stored string is parsed back into an object,
                        // so the upload is nested JSON rather than strings. Keys are copied with
                        // ToList before the loops.
                        JObject setting = new JObject();
                        foreach (string account in dict_account_setting.Keys.ToList())
                        {
                            JObject inner1 = new JObject();
                            var dict_setting = dict_account_setting[account];
                            foreach (string symbol in dict_setting.Keys.ToList())
                            {
                                JObject inner2 = JsonConvert.DeserializeObject(dict_setting[symbol]) as JObject;
                                inner1[symbol] = inner2;
                            }
                            setting[account] = inner1;
                        }
                        string data = setting.ToString(Formatting.None);
                        // The uploaded text is cached in m_userConfig and userSettingData. When
                        // the service echoes it back on fun code 1, the update handler finds it
                        // equal to m_userConfig and does not read it again.
                        m_userConfig = data;
                        userSettingData = m_userConfig;
                        MainContent.QuoteAPI.SetUserConfig(queryName, 1, data);
                        Func.SystemLogger(LogStatus.DEBUG, this, "[SetUserConfig] " + queryName + " " + data);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                });
                mThread.Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Logs the raw message and handles it on a new thread of its own. There are three message
        /// kinds. A login status of "OK" triggers QueryUserConfig. A DCORE.DATAUPDATE naming this
        /// queryName triggers a re-query. A message addressed to queryName carries "code|json" with
        /// either the defaults or the user values.
        /// </summary>
        void QuoteAPI_OnUserConfigUpdate(string strQueryName, string strData)
        {
            Func.SystemLogger(LogStatus.DEBUG, this, "[QuoteAPI_OnUserConfigUpdate] strQueryName=" + strQueryName + " strData=" + strData);

            Thread mThread = new Thread(() =>
            {
                try
                {
                    if (strQueryName == "DCORE.LOGIN.STATUS" && strData == "OK")
                    {
                        queryUserConfig_ready = true;
                        QueryUserConfig();
                    }
                    else if (strQueryName == "DCORE.DATAUPDATE")
                    {
                        // For example, strData equal to queryName followed by "|2" gives funCode 2
                        // and a new query for the defaults. Any code other than "1" or "2" leaves
                        // funCode at 0, and nothing is sent.
                        string[] split = strData.Split('|');
                        if (split.Length > 1 && split[0] == queryName)
                        {
                            int funCode = 0;
                            if (split[1] == "2")
                            {
                                funCode = 2;
                            }
                            else if (split[1] == "1")
                            {
                                funCode = 1;
                            }
                            if (funCode > 0)
                            {
                                MainContent.QuoteAPI.QueryUserConfig(queryName, funCode);
                                Func.SystemLogger(LogStatus.DEBUG, this, $"[QuoteAPI_OnUserConfigUpdate] QueryUserConfig {queryName} {funCode}");
                            }
                        }
                    }
                    else if (strQueryName == queryName && strData != null && strData != "")
                    {
                        // Doubled separators are collapsed first, so "1||{...}" parses the same as
                        // "1|{...}". Only split[1] is used as the payload.
                        strData = strData.Replace("||", "|");
                        string[] split = strData.Split('|');
                        if (split.Length > 1)
                        {
                            if (split[0] == "2")
                            {
                                // Changed default text is cached and loaded. ReadDefaultConfig
                                // ends by merging the user values again or by pushing. For
                                // unchanged text, the defaults are marked received and pushed
                                // again as they are.
                                if (m_userConfig_default != split[1])
                                {
                                    m_userConfig_default = split[1];
                                    ReadDefaultConfig(split[1]);
                                }
                                else
                                {
                                    Func.SystemLogger(LogStatus.DEBUG, this, $"[QuoteAPI_OnUserConfigUpdate] m_userConfig_default 相同不處理");
                                    getDefaultSetting = true;
                                    CheckDefaultAndUserSetting(true);
                                }
                                // On the first default message of the session, getUserSetting is
                                // reset, so no later push runs until user values arrive. It then
                                // subscribes to the user channel and asks for the user values.
                                // This is how COMMON obtains them, since QueryUserConfig only
                                // asked for the defaults.
                                if (isFirstTimeDefaultUserConfigUpdate)
                                {
                                    isFirstTimeDefaultUserConfigUpdate = false;
                                    getUserSetting = false;
                                    int userConfig_funCode = 1;
                                    Func.SystemLogger(LogStatus.DEBUG, this, "[QuoteAPI_OnUserConfigUpdate] 第一次收到 defaultConfig --> 訂閱 userConfig & Query userConfig");
                                    if (!list_subUserConfig_funCode.Contains(userConfig_funCode))
                                    {
                                        list_subUserConfig_funCode.Add(userConfig_funCode);
                                        MainContent.QuoteAPI.SubUserConfig(queryName, userConfig_funCode);
                                        Func.SystemLogger(LogStatus.DEBUG, this, $"[QuoteAPI_OnUserConfigUpdate] SubUserConfig {queryName} {userConfig_funCode}");
                                    }
                                    MainContent.QuoteAPI.QueryUserConfig(queryName, userConfig_funCode);
                                    Func.SystemLogger(LogStatus.DEBUG, this, $"[QuoteAPI_OnUserConfigUpdate] QueryUserConfig {queryName} {userConfig_funCode}");
                                }
                            }
                            else if (split[0] == "1")
                            {
                                // Changed user text is cached and merged, and ReadUserConfig then
                                // pushes. For unchanged text, the call with false only logs,
                                // because CheckDefaultAndUserSetting returns early when nothing
                                // changed.
                                if (m_userConfig != split[1])
                                {
                                    m_userConfig = split[1];
                                    ReadUserConfig(split[1]);
                                }
                                else
                                {
                                    Func.SystemLogger(LogStatus.DEBUG, this, $"[QuoteAPI_OnUserConfigUpdate] m_userConfig 相同不處理");
                                    getUserSetting = true;
                                    CheckDefaultAndUserSetting(false);
                                }
                                // The first user message forces a push even when its text matched
                                // the cached m_userConfig, for example the echo of an earlier
                                // upload.
                                if (isFirstTimeUserConfigUpdate)
                                {
                                    Func.SystemLogger(LogStatus.DEBUG, this, "[QuoteAPI_OnUserConfigUpdate] 第一次收到 userConfig --> 設定交易安全設定給 TCore");
                                    isFirstTimeUserConfigUpdate = false;
                                    CheckDefaultAndUserSetting(true);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });
            mThread.Start();
        }
        /// <summary>
        /// Replaces both the default map and the merged map with the defaults. User values that
        /// were already received are then merged over them again by ReadUserConfig.
        /// Empty data leaves both maps empty.
        /// </summary>
        void ReadDefaultConfig(string data)
        {
            try
            {
                // The raw text is recorded even if it fails to parse. Clearing
                // dict_account_setting also drops any user values merged earlier; the re-merge at
                // the end of this method restores them.
                defaultSettingData = data;
                dict_account_setting_default.Clear();
                dict_account_setting.Clear();
                Func.SystemLogger(LogStatus.DEBUG, this, $"[ReadDefaultConfig] data={data}");
                if (data != "")
                {
                    JObject json = JsonConvert.DeserializeObject(data) as JObject;
                    // Returning here skips the flag update and push after the try block. Data that
                    // is not a JSON object therefore leaves getDefaultSetting unchanged and empty
                    // maps.
                    if (json == null) return;
                    // Top-level properties are accounts, and accounts whose value is not an object
                    // are skipped. A product value that is not an object makes the cast null, and
                    // the ToString call throws. The catch then ends the load with only the
                    // accounts read so far.
                    foreach (string property in json.Properties().Select(p => p.Name).ToList())
                    {
                        JObject accountJson = json[property] as JObject;
                        if (accountJson != null)
                        {
                            List<string> prods = accountJson.Properties().Select(p => p.Name).ToList();
                            var defaultProdSettings = new Dictionary<string, string>();
                            foreach (string prod in prods)
                            {
                                string _val = (accountJson[prod] as JObject).ToString(Formatting.None);                                
                                // Both branches store the same value, so "ALL" is kept like any
                                // other product.
                                if (prod == "ALL")
                                {
                                    defaultProdSettings[prod] = _val;
                                }
                                else
                                {
                                    defaultProdSettings[prod] = _val;
                                }
                            }
                            dict_account_setting_default[property] = defaultProdSettings;

                            // The merged map gets its own dictionary holding the same strings.
                            // Merging user values into it later leaves
                            // dict_account_setting_default untouched.
                            var prodSettings = new Dictionary<string, string>();
                            foreach (string prod in prods)
                            {
                                string _val = (accountJson[prod] as JObject).ToString(Formatting.None);
                                prodSettings[prod] = _val;
                            }
                            dict_account_setting[property] = prodSettings;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // This runs after a parse exception too, though not after the early return above. If
            // user values are already known, they are merged again and ReadUserConfig pushes.
            // Otherwise the push is tried now, and it only proceeds when getUserSetting is also
            // true.
            getDefaultSetting = true;
            if (getUserSetting && !string.IsNullOrEmpty(userSettingData))
                ReadUserConfig(userSettingData);
            else
                CheckDefaultAndUserSetting(true);
        }
        /// <summary>
        /// Records the text and merges each account's products into dict_account_setting, with user
        /// properties overriding the default ones. Under SyncApConfig "1" or "2", non-empty data
        /// first clears the existing trade-alert state. Empty data instead calls
        /// RiskSetting_Local_To_ApConfig. It ends by marking user values received and pushing.
        /// </summary>
        void ReadUserConfig(string data)
        {
            try
            {
                userSettingData = data;
                Func.SystemLogger(LogStatus.DEBUG, this, $"[ReadUserConfig] data={data}");
                if (data != "")
                {
                    string SyncApConfig = Util.ReadString("AppManager", "SyncApConfig", null, user_setting, encode: "utf-8", size: 1024);
                    if (string.IsNullOrEmpty(SyncApConfig)) SyncApConfig = Func.GetAppGlobalPermanentData("SyncApConfig", "0");
                    Func.SystemLogger(LogStatus.DEBUG, this, $"[ReadUserConfig] SyncApConfig={SyncApConfig}");
                    if (SyncApConfig == "1" || SyncApConfig == "2")
                    {
                        // The alert-account list, its stored value and the Action -2 call are
                        // handled only when the broker is ready. The three item collections below
                        // are cleared either way.
                        if (TradeAccount.is_COMMAND_MSG_BROKER_READY)
                        {
                            //帳號交易警示清單
                            lock (TradeAccount.list_tradeAlertAccount)
                            {
                                TradeAccount.list_tradeAlertAccount.Clear();
                            }
                            Func.SetAppPermanentData("TradeAlertAccount", "");

                            if (MainContent.TradeAccountAPI != null)
                            {
                                TradeAlertItem item = Common.Get_TCTradeAccountAPILib_TradeAlertItem();
                                item.Action = -2;
                                MainContent.TradeAccountAPI.SetTradeAlert(item);
                                Func.SystemLogger(LogStatus.DEBUG, this, "[ReadUserConfig] delete RiskSetting all Load item SetTradeAlert Action=" + item.Action);
                            }
                            else
                            {
                                Func.SystemLogger(LogStatus.DEBUG, this, $"[ReadUserConfig] TradeAccountAPI is null");
                            }
                        }
                        //期貨個別商品
                        lock (TradeAccount.dict_tradeAlertItem)
                        {
                            TradeAccount.dict_tradeAlertItem.Clear();
                        }
                        //交易警示
                        lock (TradeAccount.dict_tradeAlertSymbolList)
                        {
                            TradeAccount.dict_tradeAlertSymbolList.Clear();
                        }
                        //委託價警示與過濾
                        lock (Setting.dict_orderSecurityItem)
                        {
                            Setting.dict_orderSecurityItem.Clear();
                        }
                    }
                    // If the text does not parse to an object, this return skips the flag update
                    // and push at the end, so getUserSetting stays as it was.
                    JObject json = JsonConvert.DeserializeObject(data) as JObject;
                    if (json == null) return;
                    List<string> accounts = json.Properties().Select(p => p.Name).ToList();
                    foreach (string account in accounts)
                    {
                        Dictionary<string, string> dict_prod_setting = null;
                        // Accounts that are not in the defaults get a new product map, so
                        // user-only accounts are pushed as well.
                        if (dict_account_setting.ContainsKey(account))
                        {
                            dict_prod_setting = dict_account_setting[account];
                        }
                        else
                        {
                            dict_prod_setting = new Dictionary<string, string>();
                            dict_account_setting[account] = dict_prod_setting;
                        }
                        JObject accountJson = json[account] as JObject;
                        if (accountJson != null)
                        {
                            List<string> prods = accountJson.Properties().Select(p => p.Name).ToList();
                            foreach (string prod in prods)
                            {
                                JObject userProdJson = accountJson[prod] as JObject;

                                #region 交易安全設定的商品名稱
                                // The product display name is taken from the user values even when
                                // it is empty. CheckDefaultAndUserSetting stores only non-empty
                                // names.
                                if (userProdJson["Name"] != null)
                                {
                                    string name = userProdJson["Name"].ToString();
                                    Common.dict_product_name[prod] = name;
                                }
                                #endregion

                                // Each user property overwrites the one in the stored default, and
                                // the other properties keep their default values. Values are
                                // stored through ToString, so numbers become strings and a nested
                                // object becomes its indented JSON text. For example, default
                                // {"A":"1","B":"2"} with user {"B":3} gives {"A":"1","B":"3"}.
                                if (dict_prod_setting.ContainsKey(prod))
                                {
                                    JObject mergedJson = JsonConvert.DeserializeObject(dict_prod_setting[prod]) as JObject;
                                    foreach (string prop in userProdJson.Properties().Select(p => p.Name).ToList())
                                    {
                                        mergedJson[prop] = userProdJson[prop].ToString();
                                    }
                                    string val = mergedJson.ToString(Formatting.None);
                                    dict_prod_setting[prod] = val;
                                }
                                else
                                {
                                    // A product found only in the user values is stored as
                                    // received, keeping its original value types.
                                    string val = userProdJson.ToString(Formatting.None);
                                    dict_prod_setting[prod] = val;
                                }
                            }
                        }
                    }
                }
                else
                {
                    string SyncApConfig = Util.ReadString("AppManager", "SyncApConfig", null, user_setting, encode: "utf-8", size: 1024);
                    if (string.IsNullOrEmpty(SyncApConfig)) SyncApConfig = Func.GetAppGlobalPermanentData("SyncApConfig", "0");
                    Func.SystemLogger(LogStatus.DEBUG, this, $"[ReadUserConfig] SyncApConfig={SyncApConfig}");
                    if (SyncApConfig == "1" || SyncApConfig == "2")
                    {
                        Func.SystemLogger(LogStatus.DEBUG, this, $"[ReadUserConfig] userSettingData is empty --> RiskSetting_Local_To_ApConfig");
                        // Empty user data under SyncApConfig "1" or "2" is passed on to
                        // RiskSetting_Local_To_ApConfig instead of clearing anything.
                        RiskSetting_Local_To_ApConfig();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // Reached after a normal run or a caught exception, but not after the early return
            // above.
            getUserSetting = true;
            CheckDefaultAndUserSetting(true);
        }
        /// <summary>
        /// Does nothing unless SyncApConfig is "1" or "2" and the changed flag is true. Both data
        /// sets must have been received, and at least one of them must be non-empty. It then clears
        /// the existing alert state and queues every product of the merged map. It uses the default
        /// map only when the merged map is empty. Each queued account is added to the alert-account
        /// list.
        /// </summary>
        public void CheckDefaultAndUserSetting(bool userSettingDataChanged)
        {
            try
            {
                Func.SystemLogger(LogStatus.DEBUG, this, "[CheckDefaultAndUserSetting] userSettingDataChanged=" + userSettingDataChanged + " getUserSetting=" + getUserSetting + " getDefaultSetting=" + getDefaultSetting + " userSettingData=" + userSettingData + " defaultSettingData=" + defaultSettingData);

                string SyncApConfig = Util.ReadString("AppManager", "SyncApConfig", null, user_setting, encode: "utf-8", size: 1024);
                if (string.IsNullOrEmpty(SyncApConfig)) SyncApConfig = Func.GetAppGlobalPermanentData("SyncApConfig", "0");
                Func.SystemLogger(LogStatus.DEBUG, this, $"[CheckDefaultAndUserSetting] SyncApConfig={SyncApConfig}");
                if (SyncApConfig == "1" || SyncApConfig == "2")
                {
                    if (!userSettingDataChanged) return;
                    if (getUserSetting && getDefaultSetting)
                    {
                        if (userSettingData != "" || defaultSettingData != "")
                        {
                            //帳號交易警示清單
                            lock (TradeAccount.list_tradeAlertAccount)
                            {
                                TradeAccount.list_tradeAlertAccount.Clear();
                            }
                            Func.SetAppPermanentData("TradeAlertAccount", "");

                            // Pending queued pushes and their timer are discarded before the
                            // Action -1 call. Entries queued before this reset therefore cannot be
                            // sent after it. Without TradeAccountAPI, the three item collections
                            // are not cleared here, but new items are still queued below.
                            if (MainContent.TradeAccountAPI != null)
                            {
                                myStruct trash1; 
                                while (setToTCoreQueue.TryDequeue(out trash1)) { }
                                if (setToTCoreTimer != null)
                                {
                                    setToTCoreTimer.Dispose();
                                    setToTCoreTimer = null;
                                }

                                TradeAlertItem item = Common.Get_TCTradeAccountAPILib_TradeAlertItem();
                                item.Action = -1;
                                MainContent.TradeAccountAPI.SetTradeAlert(item);
                                Func.SystemLogger(LogStatus.DEBUG, this, "[CheckDefaultAndUserSetting] delete RiskSetting all item SetTradeAlert Action=" + item.Action);
                                //期貨個別商品
                                lock (TradeAccount.dict_tradeAlertItem)
                                {
                                    TradeAccount.dict_tradeAlertItem.Clear();
                                }
                                //交易警示
                                lock (TradeAccount.dict_tradeAlertSymbolList)
                                {
                                    TradeAccount.dict_tradeAlertSymbolList.Clear();
                                }
                                //委託價警示與過濾
                                lock (Setting.dict_orderSecurityItem)
                                {
                                    Setting.dict_orderSecurityItem.Clear();
                                }
                            }
                            else
                            {
                                Func.SystemLogger(LogStatus.DEBUG, this, $"[CheckDefaultAndUserSetting] TradeAccountAPI is null");
                            }
                            // ReadDefaultConfig fills the merged map with the defaults too, so
                            // this branch normally covers them. The default map is used only when
                            // the merged map has been emptied.
                            if (dict_account_setting.Count > 0)
                            {
                                foreach (string account in dict_account_setting.Keys.ToList())
                                {
                                    foreach (string prod in dict_account_setting[account].Keys.ToList())
                                    {
                                        string val = dict_account_setting[account][prod];
                                        try
                                        {
                                            // Each product is parsed and queued inside its own
                                            // try. A bad entry is skipped silently and the rest
                                            // are still pushed. Its account is added to the alert
                                            // list only if queuing did not throw.
                                            JObject json = JsonConvert.DeserializeObject(val) as JObject;
                                            Func.SystemLogger(LogStatus.DEBUG, this, $"[CheckDefaultAndUserSetting] do SetToTCore (user setting)");
                                            AddSetToTCoreQueue(account, prod, json, 300);
                                            //帳號交易警示清單
                                            lock (TradeAccount.list_tradeAlertAccount)
                                            {
                                                if (!TradeAccount.list_tradeAlertAccount.Contains(account)) TradeAccount.list_tradeAlertAccount.Add(account);
                                            }

                                            #region 交易安全設定的商品名稱
                                            try
                                            {
                                                // Only non-empty names overwrite the stored display
                                                // name. A failure here does not undo the queued
                                                // push.
                                                if (json["Name"] != null)
                                                {
                                                    string name = json["Name"].ToString();
                                                    if (name != "")
                                                        Common.dict_product_name[prod] = name;
                                                }
                                            }
                                            catch (Exception) { }
                                            #endregion
                                        }
                                        catch (Exception) { }
                                    }
                                }
                            }
                            else if (dict_account_setting_default.Count > 0)
                            {
                                foreach (string account in dict_account_setting_default.Keys.ToList())
                                {
                                    foreach (string prod in dict_account_setting_default[account].Keys.ToList())
                                    {
                                        string val = dict_account_setting_default[account][prod];
                                        try
                                        {
                                            JObject json = JsonConvert.DeserializeObject(val) as JObject;
                                            Func.SystemLogger(LogStatus.DEBUG, this, $"[CheckDefaultAndUserSetting] do SetToTCore (default setting)");
                                            AddSetToTCoreQueue(account, prod, json, 300);
                                            //帳號交易警示清單
                                            lock (TradeAccount.list_tradeAlertAccount)
                                            {
                                                if (!TradeAccount.list_tradeAlertAccount.Contains(account)) TradeAccount.list_tradeAlertAccount.Add(account);
                                            }

                                            #region 交易安全設定的商品名稱
                                            try
                                            {
                                                if (json["Name"] != null)
                                                {
                                                    string name = json["Name"].ToString();
                                                    if (name != "")
                                                        Common.dict_product_name[prod] = name;
                                                }
                                            }
                                            catch (Exception) { }
                                            #endregion
                                        }
                                        catch (Exception) { }
                                    }
                                }
                            }
                            // Runs once after the loops and persists the names gathered in this
                            // pass and in ReadUserConfig.
                            Common.SaveProductName();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion
    }
}
