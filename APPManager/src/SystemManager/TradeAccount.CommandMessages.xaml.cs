/*
 * Handles the trade-account side of the TCore command channel. TradeAccountAPI_OnCommandMsg
 * dispatches system, category, trade-alert and error messages, and from them fills the broker
 * lookup tables, reloads risk alert settings and retries failed connections.
 * GetTradeAlertSettingFromTCore rebuilds the alert account list and the per-account item and
 * symbol tables under a lock on list_tradeAlertAccount, deleting in TCore any items the current
 * build or show settings reject, then sets tradeAlertItemReady and fills the setting fields. The
 * broker dictionaries filled from category messages feed UpdateNeedCert, UpdateNeedLicenKey and
 * UpdateBrokerName, which write flags and display names onto a ConnectionData. ClearData empties
 * the shared tables and re-arms the first-time risk-setting step.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;
using I4Framework;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Documents;
using ReadINI;
using System.Management;
using System.Windows.Automation;
using System.Windows.Threading;
using APPManager;

namespace APPManager.SystemManager
{
    public partial class TradeAccount : UserControl
    {
        /// <summary>
        /// Reloads risk alert settings from TCore into dict_tradeAlertItem, dict_tradeAlertID and
        /// dict_tradeAlertSymbolList, then fills the setting fields. Readers should check
        /// tradeAlertItemReady, which is false during the rebuild and set true only after the lock
        /// is released. An exception after the tables are cleared is logged and leaves the flag
        /// false and the tables partly filled.
        /// </summary>
        public void GetTradeAlertSettingFromTCore()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[GetTradeAlertSettingFromTCore] start" });//debug

                // The lock covers clearing and refilling the account list and both item tables, so
                // code that locks the same list does not see them half built.
                lock (list_tradeAlertAccount)
                {
                    list_tradeAlertAccount.Clear();
                    // ALL is added first, so the per-account loop below also fetches the items
                    // stored under the ALL account.
                    list_tradeAlertAccount.Add("ALL");

                    // The persisted value is a comma-separated list of broker-account strings; an
                    // empty or missing value leaves ALL as the only entry.
                    String TradeAlertAccount = Func.GetAppPermanentData("TradeAlertAccount", "");
                    // In TW builds only the length is logged, which keeps account numbers out of
                    // the log.
                    if (Common.IsTW == true)
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "TradeAlertAccount.Length=" + TradeAlertAccount.Length });//debug
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "TradeAlertAccount=" + TradeAlertAccount });//debug
                    }
                    String[] TradeAlertAccounts = TradeAlertAccount.Split(',');
                    foreach (String account in TradeAlertAccounts)
                    {
                        // Empty pieces, as from a trailing comma, and raw entries already in the
                        // list are skipped. The duplicate check compares the entry before its
                        // broker part is rewritten below.
                        if ("" != account && !list_tradeAlertAccount.Contains(account))
                        {
                            // Only the part before the first dash is taken as the broker ID and
                            // swapped for its broker group; the remaining parts are rejoined with
                            // dashes unchanged. Example: with GetBrokerGroup("9001") returning
                            // "G1", the entry "9001-ABC" becomes "G1-ABC". Without a
                            // TradeAccountAPI the entry is kept as it is.
                            String[] split = account.Split('-');
                            String getBrokerIDByBrokerGroup = split[0];
                            if (null != MainContent.TradeAccountAPI)
                            {
                                getBrokerIDByBrokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(split[0]);
                            }
                            String ret = getBrokerIDByBrokerGroup;
                            for (int i = 1; i < split.Length; i++)
                            {
                                ret += "-" + split[i];
                            }
                            list_tradeAlertAccount.Add(ret);
                        }
                    }

                    // Both item tables are emptied and the ready flag dropped before any TCore
                    // query, so a failure midway leaves them partly filled and marked not ready.
                    dict_tradeAlertItem.Clear();
                    dict_tradeAlertSymbolList.Clear();
                    tradeAlertItemReady = false;

                    string GetTradeAlertSymbolList = MainContent.TradeAccountAPI.GetTradeAlertSymbolList();
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "GetTradeAlertSymbolList=" + GetTradeAlertSymbolList });//debug

                    // The symbol list is separated by semicolons. An empty string splits into one
                    // empty symbol, so each account is still queried once, with an empty symbol.
                    List<string> splits = GetTradeAlertSymbolList.Split(';').ToList();
                    foreach (String account in list_tradeAlertAccount)
                    {
                        foreach (String Symbol in splits)
                        {
                            // For every account and symbol pair, items are fetched by index from 0
                            // to count minus one, each into a fresh item object.
                            int count = MainContent.TradeAccountAPI.GetTradeAlertItemCount(account, Symbol);
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[GetTradeAlertSettingFromTCore] GetTradeAlertItemCount count=" + count + " broker_acc=" + account + " symbol=" + Symbol });//debug

                            for (int i = 0; i < count; i++)
                            {
                                TCTradeAccountAPILib.TradeAlertItem item = Common.Get_TCTradeAccountAPILib_TradeAlertItem();
                                MainContent.TradeAccountAPI.GetTradeAlert(account, Symbol, i, item);

                                String Account1 = item.Account;
                                // In TW builds the account is masked with Util.MaskID for the log
                                // line only; the item keeps its real account.
                                if (Common.IsTW == true)
                                {
                                    Account1 = Util.MaskID(item.Account);
                                }
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[GetTradeAlertSettingFromTCore] GetTradeAlert Account=" + Account1 + " Action=" + item.Action + " AlertID=" + item.AlertID + " ConditionType=" + item.ConditionType + " Exchange=" + item.Exchange + " Frequency=" + item.Frequency + " Interval=" + item.Interval + " Side=" + item.Side + " Status=" + item.Status + " Symbol=" + item.Symbol + " SymbolType=" + item.SymbolType + " Trades=" + item.Trades + " UserKey=" + item.UserKey + " Extend=" + item.Extend });//debug
                                // Every fetched item is registered by AlertID before any filter
                                // below, so items deleted here stay in dict_tradeAlertID and a
                                // later delete notification for that ID can still find them.
                                dict_tradeAlertID[item.AlertID] = item;

                                if (Common.version_type == Common.VersionType.JALRELOR || Common.version_type == Common.VersionType.TW)
                                {
                                    if (Common.version_type == Common.VersionType.TW)
                                    {
                                        //2022/12/28 //新增風險設定，想與只要顯示不同，但主檔畫面上卻顯示出來
                                        if (item.Symbol == "FUTURE" || item.Symbol == "OPTION" || item.Symbol == "STOCK")
                                        {
                                            // TW builds delete items whose symbol is a whole
                                            // category (FUTURE, OPTION or STOCK) in TCore and skip
                                            // them, so they never reach the item tables.
                                            DeleteTradeAlertItem(item);
                                            continue;
                                        }
                                    }

                                    // When a show setting is not "1", items with the matching user
                                    // key are deleted in TCore and skipped. The checks for MaxQty,
                                    // TradesAlert and TradesBlock each test one setting against
                                    // one user key.
                                    if (ShowSetting_TradeAlertMaxQty != "1" && item.UserKey == "TradeAlert_MaxQty")
                                    {
                                        Func.SystemLogger(Define.LogStatus.DEBUG, "APPManager.SystemManager.TradeAccount", new string[] { "[GetTradeAlertSettingFromTCore] 1 DeleteTradeAlertItem AlertID=" + item.AlertID + " ShowSetting_TradeAlertMaxQty != 1" });//debug
                                        DeleteTradeAlertItem(item);
                                        continue;
                                    }

                                    if (ShowSetting_TradeAlertTradesAlert != "1" && item.UserKey == "TradeAlert_TradesAlert")
                                    {
                                        Func.SystemLogger(Define.LogStatus.DEBUG, "APPManager.SystemManager.TradeAccount", new string[] { "[GetTradeAlertSettingFromTCore] 2 DeleteTradeAlertItem AlertID=" + item.AlertID + " ShowSetting_TradeAlertTradesAlert != 1" });//debug
                                        DeleteTradeAlertItem(item);
                                        continue;
                                    }

                                    if (ShowSetting_TradeAlertTradesBlock != "1" && item.UserKey == "TradeAlert_TradesBlock")
                                    {
                                        Func.SystemLogger(Define.LogStatus.DEBUG, "APPManager.SystemManager.TradeAccount", new string[] { "[GetTradeAlertSettingFromTCore] 3 DeleteTradeAlertItem AlertID=" + item.AlertID + " ShowSetting_TradeAlertTradesBlock != 1" });//debug
                                        DeleteTradeAlertItem(item);
                                        continue;
                                    }

                                }

                                if (Common.version_type == Common.VersionType.JALRELOR)
                                {
                                    if (ShowSetting_TradeAlertMaxQty != "1" && item.UserKey == "TradeAlert_MaxQty")
                                    {
                                        Func.SystemLogger(Define.LogStatus.DEBUG, "APPManager.SystemManager.TradeAccount", new string[] { "[GetTradeAlertSettingFromTCore] 1 DeleteTradeAlertItem AlertID=" + item.AlertID + " ShowSetting_TradeAlertMaxQty != 1" });//debug
                                        DeleteTradeAlertItem(item);
                                        continue;
                                    }

                                    if (ShowSetting_TradeAlertTradesAlert != "1" && item.UserKey == "TradeAlert_TradesAlert")
                                    {
                                        Func.SystemLogger(Define.LogStatus.DEBUG, "APPManager.SystemManager.TradeAccount", new string[] { "[GetTradeAlertSettingFromTCore] 2 DeleteTradeAlertItem AlertID=" + item.AlertID + " ShowSetting_TradeAlertTradesAlert != 1" });//debug
                                        DeleteTradeAlertItem(item);
                                        continue;
                                    }

                                    if (ShowSetting_TradeAlertTradesBlock != "1" && item.UserKey == "TradeAlert_TradesBlock")
                                    {
                                        Func.SystemLogger(Define.LogStatus.DEBUG, "APPManager.SystemManager.TradeAccount", new string[] { "[GetTradeAlertSettingFromTCore] 3 DeleteTradeAlertItem AlertID=" + item.AlertID + " ShowSetting_TradeAlertTradesBlock != 1" });//debug
                                        DeleteTradeAlertItem(item);
                                        continue;
                                    }
                                }

                                // The system-name prefix also catches a JALRELOR core running
                                // under another build type.
                                if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR || Common.version_type == Common.VersionType.TW)
                                {
                                    // For JALRELOR cores and for JALRELOR or TW builds, items with
                                    // these two user keys are deleted in TCore and left out of the
                                    // tables.
                                    if (item.UserKey == "TradeAlert_OCInterval" || item.UserKey == "TradeAlert_PlaceCount")
                                    {
                                        DeleteTradeAlertItem(item);
                                        continue;
                                    }
                                }//JALRELOR不需要做TradeAlert_OCInterval 不更改別人系統

                                // Items with a null or empty user key are deleted in TCore and
                                // skipped.
                                if (item.UserKey == null || item.UserKey == "")
                                {
                                    DeleteTradeAlertItem(item);
                                    continue;
                                }
                                else if (item.Account != "ALL" && !list_tradeAlertAccount.Contains(item.Account))
                                {
                                    // Reached for items whose account is neither ALL nor in the
                                    // rebuilt account list; such items are deleted in TCore.
                                    DeleteTradeAlertItem(item);
                                    continue;
                                }
                                else if (item.Action != (int)TCTradeAccountAPILib.TradeAlertItemAction.tcqDELETE)
                                {
                                    // Items whose Action is tcqDELETE fall through without being
                                    // added or deleted. All others go into the list for their
                                    // account, which is created on first use.
                                    List<TCTradeAccountAPILib.TradeAlertItem> list;
                                    if (dict_tradeAlertItem.ContainsKey(item.Account))
                                    {
                                        list = dict_tradeAlertItem[item.Account];
                                    }
                                    else
                                    {
                                        list = new List<TCTradeAccountAPILib.TradeAlertItem>();
                                    }
                                    // The list object is stored back under the account, so items
                                    // added to it below show up in dict_tradeAlertItem through the
                                    // same reference.
                                    dict_tradeAlertItem[item.Account] = list;

                                    bool isAdd = true;
                                    // Scans the account's list for an item with the same account,
                                    // symbol and user key. On a match, the item just fetched is
                                    // deleted in TCore and not added, so the first item fetched
                                    // for that triple is the one kept. Example: AlertIDs A1 then
                                    // A2, both ALL/FUTURE/TradeAlert_MaxQty, keep A1 and delete
                                    // A2.
                                    for (int p = 0; p < dict_tradeAlertItem[item.Account].Count; p++)
                                    {
                                        TCTradeAccountAPILib.TradeAlertItem dict_item = dict_tradeAlertItem[item.Account][p];
                                        // 2022/3/24 當同帳號下有同symbol與同userKey時，此時要移除Api中比較早的那一筆，以回傳最後一次設定值
                                        if (dict_item.Account == item.Account && dict_item.Symbol == item.Symbol && dict_item.UserKey == item.UserKey)
                                        {
                                            // TW builds mask the account in the log line with
                                            // Util.MaskID.
                                            if (Common.IsTW == true)
                                            {
                                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[GetTradeAlertSettingFromTCore] setting duplicated --> delete AlertID=" + item.AlertID + " Account=" + Util.MaskID(item.Account) + " Symbol=" + item.Symbol + " UserKey=" + item.UserKey });//debug
                                            }
                                            else
                                            {
                                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[GetTradeAlertSettingFromTCore] setting duplicated --> delete AlertID=" + item.AlertID + " Account=" + item.Account + " Symbol=" + item.Symbol + " UserKey=" + item.UserKey });//debug
                                            }
                                            DeleteTradeAlertItem(item);
                                            isAdd = false;
                                            break;
                                        }
                                    }

                                    if (isAdd == true)
                                    {
                                        list.Add(item);
                                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[GetTradeAlertSettingFromTCore] add to list AlertID=" + item.AlertID });//debug

                                        // Only items with a non-empty symbol feed the symbol
                                        // table. Each symbol is listed once per account key,
                                        // however many items share it.
                                        if (null != item.Symbol && "" != item.Symbol)//ex:FUTURE
                                        {
                                            if (list_tradeAlertAccount.Contains(item.Account))
                                            {
                                                if (!dict_tradeAlertSymbolList.ContainsKey(item.Account))
                                                {
                                                    dict_tradeAlertSymbolList[item.Account] = new List<String>();
                                                }
                                                if (!dict_tradeAlertSymbolList[item.Account].Contains(item.Symbol))
                                                {
                                                    dict_tradeAlertSymbolList[item.Account].Add(item.Symbol);
                                                }
                                            }
                                            else
                                            {
                                                if (!dict_tradeAlertSymbolList.ContainsKey("ALL"))
                                                {
                                                    dict_tradeAlertSymbolList["ALL"] = new List<String>();
                                                }
                                                if (!dict_tradeAlertSymbolList["ALL"].Contains(item.Symbol))
                                                {
                                                    dict_tradeAlertSymbolList["ALL"].Add(item.Symbol);
                                                }
                                            }
                                        }
                                    }
                                }//if (item.Action != (int)TCTradeAccountAPILib.TradeAlertItemAction.tcqDELETE)
                            }//for (int i = 0; i < count; i++)
                        }
                    }
                }//lock (list_tradeAlertAccount)  
                
                // Set outside the lock, after the tables are complete; an exception above skips
                // it.
                tradeAlertItemReady = true;

                // JALRELOR and TW fill the fields once for "ALL" with an empty symbol. Other
                // builds fill them per category.
                if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR || Common.version_type == Common.VersionType.TW)
                {
                    SetTradeAlertItem("ALL", "");//取欄位設定 若強制使用TC的風險設定則應改為"" 若使用User落地INI則應改為 FUTURE OPTION
                }
                else
                {
                    // SyncApConfig is read from the user INI first. When that is null or empty it
                    // falls back to the global persisted value, which defaults to "0".
                    string SyncApConfig = Util.ReadString("AppManager", "SyncApConfig", null, user_setting);
                    if (string.IsNullOrEmpty(SyncApConfig))
                    {
                        SyncApConfig = Func.GetAppGlobalPermanentData("SyncApConfig", "0", false);
                    }
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "SyncApConfig=" + SyncApConfig });//debug

                    // In sync modes "1" and "2" the per-category fill runs only if user or default
                    // setting data was not loaded or is empty; when both are present, no fill
                    // happens here. Any other mode always fills FUTURE, OPTION and STOCK for ALL.
                    if (SyncApConfig == "1" || SyncApConfig == "2")
                    {
                        //取欄位設定 若強制使用TC的風險設定則應改為"" 若使用User落地INI則應改為 FUTURE OPTION
                        if (!RiskSetting.getUserSetting || !RiskSetting.getDefaultSetting || RiskSetting.userSettingData == "" || RiskSetting.defaultSettingData == "")//若無設定落地，則取TCore的值
                        {
                            SetTradeAlertItem("ALL", "FUTURE");
                            SetTradeAlertItem("ALL", "OPTION");
                            SetTradeAlertItem("ALL", "STOCK");
                        }
                    }
                    else
                    {
                        SetTradeAlertItem("ALL", "FUTURE");
                        SetTradeAlertItem("ALL", "OPTION");
                        SetTradeAlertItem("ALL", "STOCK");
                    }
                }

                // If an order-security load was flagged as waiting, it is started only after the
                // alert tables are ready.
                if (Setting.waiting_get_orderSecurity == true)
                {
                    Setting.GetOrderSecurity();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Maps the NeedCert value cached for the selected broker onto the connection: "1" gives
        /// NeedPIN, "3" gives NeedPathPwd, and any other value or a broker not in the cache gives
        /// None. The cache is filled from category messages, so calling this before the broker was
        /// seen yields None.
        /// </summary>
        public void UpdateNeedCert(ConnectionData connData)
        {
            try
            {
                if (dict_broker_NeedCert.ContainsKey(connData.SelectBrokerID))
                {
                    if (dict_broker_NeedCert[connData.SelectBrokerID] == "1")
                    {
                        connData.NeedCert = NeedCertType.NeedPIN;
                    }
                    else if (dict_broker_NeedCert[connData.SelectBrokerID] == "3")
                    {
                        connData.NeedCert = NeedCertType.NeedPathPwd;
                    }
                    else
                    {
                        connData.NeedCert = NeedCertType.None;
                    }
                }
                else
                {
                    connData.NeedCert = NeedCertType.None;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Maps the NeedLicenseKey value cached for the selected broker onto two flags. "1" sets
        /// only NeedAppID, "2" sets only NeedLicenseKey, "3" sets both, and any other value or an
        /// uncached broker sets neither. Example: a cached "2" gives NeedAppID false and
        /// NeedLicenseKey true.
        /// </summary>
        public void UpdateNeedLicenKey(ConnectionData connData)
        {
            try
            {
                if (dict_broker_NeedLicenseKey.ContainsKey(connData.SelectBrokerID))
                {
                    if (dict_broker_NeedLicenseKey[connData.SelectBrokerID] == "1")
                    {
                        connData.NeedAppID = true;
                        connData.NeedLicenseKey = false;
                    }
                    else if (dict_broker_NeedLicenseKey[connData.SelectBrokerID] == "2")
                    {
                        connData.NeedAppID = false;
                        connData.NeedLicenseKey = true;
                    }
                    else if (dict_broker_NeedLicenseKey[connData.SelectBrokerID] == "3")
                    {
                        connData.NeedAppID = true;
                        connData.NeedLicenseKey = true;
                    }
                    else
                    {
                        connData.NeedAppID = false;
                        connData.NeedLicenseKey = false;
                    }
                }
                else
                {
                    connData.NeedAppID = false;
                    connData.NeedLicenseKey = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Writes the display name onto the connection. An exception during the assignment is
        /// logged and leaves the previous name.
        /// </summary>
        public void UpdateBrokerName(ConnectionData connData)
        {
            try
            {
                connData.BrokerName = GetDisplayBrokerName(connData);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Builds the display name from dict_broker_name. With ShowBrokerGroupName "0", the
        /// default, each comma-separated broker ID is mapped to its name, falling back to the ID,
        /// and the results are joined with commas: IDs "A,B" with only A named "Alpha" give
        /// "Alpha,B". Otherwise a single name is chosen, and it may be empty. On an exception the
        /// raw BrokerID is returned.
        /// </summary>
        private String GetDisplayBrokerName(ConnectionData connData)
        {
            String BrokerName = "";
            try
            {
                // The setting is read again on every call, so a change takes effect at the next
                // name update.
                if ("0" == Func.GetAppGlobalPermanentData("ShowBrokerGroupName", "0", false))
                {
                    String[] BrokerIDList = connData.BrokerID.Split(',');
                    for (int i = 0; i < BrokerIDList.Length; i++)
                    {
                        if (dict_broker_name.ContainsKey(BrokerIDList[i]))
                        {
                            if (BrokerName.Length > 0) BrokerName += ",";
                            BrokerName += dict_broker_name[BrokerIDList[i]];
                        }
                        else
                        {
                            if (BrokerName.Length > 0) BrokerName += ",";
                            BrokerName += BrokerIDList[i];
                        }
                    }
                }
                else
                {
                    // The null-or-empty check keeps an unset SelectBrokerID from reaching
                    // ContainsKey, which throws for a null key.
                    if (!string.IsNullOrEmpty(connData.SelectBrokerID) && dict_broker_name.ContainsKey(connData.SelectBrokerID))
                    {
                        BrokerName = dict_broker_name[connData.SelectBrokerID];
                    }
                    // Falls back only when the selected broker has no name. A multi-ID string is
                    // resolved through the broker group of its first ID, and a single ID is looked
                    // up directly.
                    if ("" == BrokerName)
                    {
                        if (connData.BrokerID.Contains(','))
                        {
                            String[] BrokerIDList = connData.BrokerID.Split(',');
                            String newBrokerID = MainContent.TradeAccountAPI.GetBrokerGroup(BrokerIDList[0]);
                            if (!string.IsNullOrEmpty(newBrokerID) && dict_broker_name.ContainsKey(newBrokerID))
                            {
                                BrokerName = dict_broker_name[newBrokerID];
                            }
                        }
                        else
                        {
                            if (dict_broker_name.ContainsKey(connData.BrokerID))
                            {
                                BrokerName = dict_broker_name[connData.BrokerID];
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                BrokerName = connData.BrokerID;
            }

            return BrokerName;
        }

        /// <summary>
        /// Receives TCore command messages, and MsgType picks the branch. System messages track
        /// whether TCore is online, category messages load broker data and risk settings,
        /// trade-alert messages refresh one alert, and error messages may retry the connection.
        /// Exceptions are logged and swallowed.
        /// </summary>
        public void TradeAccountAPI_OnCommandMsg(int MsgType, int MsgCode, String Msg)
        {
            try
            {
                //connect 忙碌返回屬正常，可能tcore啟動中，不用顯示訊息
                if (MsgType == (int)TCoreCommandMsgType.COMMAND_MSG_ERROR && MsgCode == (int)TCoreCommandStatus.COMMAND_STATUS_API_NOT_READY)
                {
                    return;
                }

                // Every message that passes the early return is logged with its raw type, code and
                // text.
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[]
                { String.Format(
                        "[TradeAccountAPI_OnCommandMsg] MsgType={0}, MsgCode={1}, Msg={2}",
                        MsgType,
                        MsgCode,
                        Msg
                    )});

                if (MsgType == (int)TCoreCommandMsgType.COMMAND_MSG_SYSTEM)
                {
                    if (MsgCode == (int)TCoreCommandSystem.COMMAND_SYS_TCORE_ONLINE)
                    {
                        // Going online resets the retry counter used by the error branch, so each
                        // online period gets the full number of reconnect attempts.
                        MainContent.tradeAccountAPI_connected = true;
                        MainContent.tradeAccountAPI_connect_count = 0;
                    }
                    else if (MsgCode == (int)TCoreCommandSystem.COMMAND_SYS_TCORE_OFFLINE)
                    {
                        MainContent.tradeAccountAPI_connected = false;
                    }
                }
                else if (MsgType == (int)TCoreCommandMsgType.COMMAND_MSG_CATEGORY)
                {
                    //GetBroker 前要執行 ConnectAllLanServer
                    //才能 RefreshBrokerTable 
                    //才能 GetBroker
                    is_COMMAND_MSG_BROKER_READY = true;

                    // The risk-setting step runs once, and only for main window postfix "4", until
                    // ClearData re-arms the flag. The flag is cleared first, so later category
                    // messages skip the step.
                    if (MainContent.MainWindowPostfix == "4" && is_first_time_GetTradeAlertItemCount == true)
                    {
                        is_first_time_GetTradeAlertItemCount = false;

                        // With EnableRiskSetting "0", all alert state is wiped. The account list
                        // and its persisted value are emptied, and an item with Action -1 is sent
                        // to TCore, which the log records as deleting every item. The item tables
                        // are cleared only when the API exists.
                        if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false) == "0")
                        {
                            lock (list_tradeAlertAccount)
                            {
                                list_tradeAlertAccount.Clear();
                            }
                            Func.SetAppPermanentData("TradeAlertAccount", "");

                            //Delete All
                            if (null != MainContent.TradeAccountAPI)
                            {
                                TCTradeAccountAPILib.TradeAlertItem item = Common.Get_TCTradeAccountAPILib_TradeAlertItem();
                                item.Action = -1;
                                MainContent.TradeAccountAPI.SetTradeAlert(item);
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[]{"[TradeAccountAPI_OnCommandMsg] delete RiskSetting all item SetTradeAlert Action=" + item.Action});
                                dict_tradeAlertItem.Clear();
                                dict_tradeAlertSymbolList.Clear();
                            }
                        }
                        else
                        {
                            // JALRELOR cores and JALRELOR or TW builds always pull the settings
                            // from TCore.
                            if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR || Common.version_type == Common.VersionType.TW)
                            {
                                GetTradeAlertSettingFromTCore();//tc-->ap
                            }
                            else
                            {
                                string SyncApConfig = Util.ReadString("AppManager", "SyncApConfig", null, user_setting);
                                if (string.IsNullOrEmpty(SyncApConfig))
                                {
                                    SyncApConfig = Func.GetAppGlobalPermanentData("SyncApConfig", "0", false);
                                }
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[TradeAccountAPI_OnCommandMsg] SyncApConfig=" + SyncApConfig });//debug
                                // In sync modes "1" and "2", TCore is the source only when user
                                // settings were loaded but came back empty; the pulled values are
                                // then written back to the app config. Otherwise nothing is pulled
                                // here. Any other mode always pulls.
                                if (SyncApConfig == "1" || SyncApConfig == "2")
                                {
                                    if (RiskSetting.getUserSetting && string.IsNullOrEmpty(RiskSetting.userSettingData)) //若未有落地，則維持crash防呆狀況
                                    {
                                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[TradeAccountAPI_OnCommandMsg] userSettingData is empty --> 取 tcore 交易安全設定 GetTradeAlertSettingFromTCore" });//debug
                                        GetTradeAlertSettingFromTCore();//tc-->ap
                                        RiskSetting.self.SetTCoreSavedSettingToApConfig();
                                    }
                                }
                                else
                                {
                                    GetTradeAlertSettingFromTCore();//tc-->ap
                                }
                            }
                        }

                    }

                    // For category messages MsgCode holds the broker count, and brokers are read
                    // by index from 0 to MsgCode minus one. A zero or negative code reads none.
                    int _cnt = MsgCode;
                    for (int i = 0; i < _cnt; i++)
                    {
                        TCTradeAccountAPILib.BrokerItem item = Common.Get_TCTradeAccountAPILib_BrokerItem();
                        // Only items for which GetBroker returns a positive value are used. Each
                        // dictionary below keeps the first value seen for a broker ID, so repeated
                        // category messages do not overwrite it.
                        if (MainContent.TradeAccountAPI.GetBroker(i, item) > 0)
                        {
                            if (!dict_broker_name.ContainsKey(item.BrokerID))
                            {
                                try
                                {
                                    // GetItemData is called only once the API reports ready. If
                                    // the logging throws, the catch still stores the name.
                                    if (Common.TCTradeAccountAPI_is_ready == true)
                                    {
                                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { string.Format(
                                            "[TradeAccountAPI_OnCommandMsg] BrokerID={0} BrokerName={1} CanChangePassword={2} NeedCert={3}",
                                            item.BrokerID,
                                            item.BrokerName,
                                            item.CanChangePassword,
                                            item.GetItemData("NeedCert")
                                        )});
                                    }
                                    else
                                    {
                                        Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { String.Format(
                                            "[TradeAccountAPI_OnCommandMsg] BrokerID={0} BrokerName={1} CanChangePassword={2}",
                                            item.BrokerID,
                                            item.BrokerName,
                                            item.CanChangePassword
                                        )});
                                    }
                                    dict_broker_name[item.BrokerID] = item.BrokerName;
                                }
                                catch (Exception)
                                {
                                    // some version of TCore shouldn't apply BrokerName as it's  not implemented
                                    dict_broker_name[item.BrokerID] = item.BrokerName;
                                }
                            }

                            if (!dict_broker_canChangePwd.ContainsKey(item.BrokerID))
                            {
                                dict_broker_canChangePwd[item.BrokerID] = item.CanChangePassword;
                            }

                            if (!dict_broker_NeedCert.ContainsKey(item.BrokerID))
                            {
                                try
                                {
                                    // NeedCert is stored only when the API is ready. Otherwise, or
                                    // if GetItemData throws, the key stays absent, so a later
                                    // category message can still fill it; until then
                                    // UpdateNeedCert gives None.
                                    if (Common.TCTradeAccountAPI_is_ready == true)
                                    {
                                        string NeedCert = item.GetItemData("NeedCert");
                                        dict_broker_NeedCert[item.BrokerID] = NeedCert;
                                        Logger.Debug(this, "[TradeAccountAPI_OnCommandMsg] BrokerID=" + item.BrokerID + " NeedCert=" + NeedCert);
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }

                            if (!dict_broker_NeedLicenseKey.ContainsKey(item.BrokerID))
                            {
                                try
                                {
                                    // The same rule applies as for NeedCert: an absent key lets a
                                    // later message fill it, and UpdateNeedLicenKey sets neither
                                    // flag until then.
                                    if (Common.TCTradeAccountAPI_is_ready == true)
                                    {
                                        string NeedLicenseKey = item.GetItemData("NeedLicenseKey");
                                        dict_broker_NeedLicenseKey[item.BrokerID] = NeedLicenseKey;
                                        Logger.Debug(this, "[TradeAccountAPI_OnCommandMsg] BrokerID=" + item.BrokerID + " NeedLicenseKey=" + NeedLicenseKey);
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }

                    // tell others I'm readied now!
                    Func.SendMessage(this, Define.MessageType.MainProcess, null, "UpdateNeedCert");
                    // Once the broker tables are filled, the main process is notified with the
                    // names of both update steps, and the broker names are saved.
                    Func.SendMessage(this, Define.MessageType.MainProcess, null, "UpdateNeedLicenseKey");

                    SaveBrokerName();
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate ()
                    {
                    }));
                }
                else if (MsgType == (int)TCoreCommandMsgType.COMMAND_MSG_TRADEALERT)
                {
                    // For trade-alert messages, Msg carries the alert ID.
                    string alertID = Msg;

                    // On delete, the ID is looked up first among trade alerts and then among
                    // order-security items, and the item found is marked deleted and updated. An
                    // unknown ID is passed to both delete calls on an item with only AlertID set.
                    if (MsgCode == (int)TCoreCommandTradeAlert.COMMAND_ALERT_DELETE)
                    {
                        if (dict_tradeAlertID.ContainsKey(alertID))
                        {
                            dict_tradeAlertID[alertID].Status = (int)TCTradeAccountAPILib.TradeAlertItemStatus.tcsDELETED;
                            UpdateTradeAlertItem(dict_tradeAlertID[alertID]);
                        }
                        else if (dict_orderSecurityID.ContainsKey(alertID))
                        {
                            dict_orderSecurityID[alertID].Status = (int)TCTradeAdvAPILib.OrderSecurityStatus.tcsDELETED;
                            UpdateOrderSecurity(dict_orderSecurityID[alertID]);
                        }
                        else
                        {
                            //1.這2個DITCT是不會保存資料讓每筆資料建立與刪除
                            //2.使用時機：以檢查歷史資料，只有暫時拿來用優化查找速度
                            TCTradeAccountAPILib.TradeAlertItem item = Common.Get_TCTradeAccountAPILib_TradeAlertItem();
                            item.AlertID = alertID;
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[TradeAccountAPI_OnCommandMsg] 都找不到相對應的 AlertID DeleteTradeAlertItem AlertID=" + item.AlertID });//debug
                            DeleteTradeAlertItem(item);

                            TCTradeAdvAPILib.OrderSecurityItem securityItem = Common.Get_TCTradeAdvAPILib_OrderSecurityItem();
                            securityItem.AlertID = alertID;
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[TradeAccountAPI_OnCommandMsg] 都找不到相對應的 AlertID DeleteOrderSecurity AlertID=" + securityItem.AlertID });//debug
                            DeleteOrderSecurity(securityItem);
                        }
                    }//if (MsgCode == (int)TCoreCommandTradeAlert.COMMAND_ALERT_DELETE)

                    // For every trade-alert message, not only deletes, the fields for the alert's
                    // account and symbol are refilled on the UI thread at background priority. The
                    // ID is looked up again inside the callback, so the refill uses whatever the
                    // tables hold when it runs.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate ()
                    {
                        if (dict_tradeAlertID.ContainsKey(alertID))
                        {
                            SetTradeAlertItem(dict_tradeAlertID[alertID].Account, dict_tradeAlertID[alertID].Symbol);
                        }
                        //如果是空的代表上一個account/symbol無量未所以沒設到

                        if (dict_orderSecurityID.ContainsKey(alertID))
                        {
                            SetOrderSecurity(dict_orderSecurityID[alertID].Account, dict_orderSecurityID[alertID].Symbol);
                        }
                        //如果是空的代表上一個account/symbol無量未所以沒設到
                    }));
                }
                else if (MsgType == (int)TCoreCommandMsgType.COMMAND_MSG_ERROR)
                {
                    // Reconnects only for a server error, and only while fewer than the maximum
                    // number of attempts have been made since the last online message.
                    if (MainContent.tradeAccountAPI_connect_count < MainContent.tradeAccountAPI_connect_count_max)
                    {
                        if (MsgCode == (int)TradeAccountConnect.ConnectError.ERROR_CODE_SERVER_ERROR)
                        {
                            //使用上次連線的BrokerID來重新連線，以免次數用菸與損失。
                            ConnectionData item = dict_conn_current;
                            // A copy of the current connection is made with BrokerID reset to the
                            // ID the user entered, registered under that ID in both connection
                            // tables, and passed to TradeAccountAPIConnect. Example: with a
                            // maximum of 3 and the counter at 2, one more attempt runs and the
                            // counter reaches 3, which stops further retries.
                            ConnectionData c = new ConnectionData(item);
                            c.BrokerID = item.Input_BrokerID;//重新連線使用輸入的BrokerID
                            dict_conn_broker_id[c.BrokerID] = c;
                            dict_conn[c.BrokerID] = c;

                            MainContent.tradeAccountAPI_connect_count++;
                            TradeAccountAPIConnect(dict_conn_broker_id[c.BrokerID]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }


        /// <summary>
        /// Empties the broker, account, connection, binding and alert tables and marks alert data
        /// as not ready. Resetting is_first_time_GetTradeAlertItemCount lets the next category
        /// message run the risk-setting step again.
        /// </summary>
        public void ClearData()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[ClearData]" });//debug

                is_first_time_GetTradeAlertItemCount = true;

                dict_broker_name.Clear();
                dict_last_acc_broker.Clear();
                dict_account.Clear();
                dict_conn.Clear();
                
                hash_trade_account.Clear();
                hash_trade_account2.Clear();
                hash_trade_group_default.Clear();
                hash_trade_group.Clear();
                dict_broker_canChangePwd.Clear();
                dict_orderExchange.Clear();
                dict_binding_account_status.Clear();
                dict_tradeAlertItem.Clear();
                dict_tradeAlertID.Clear();
                dict_orderSecurityID.Clear();
                list_tradeAlertAccount.Clear();
                dict_tradeAlertSymbolList.Clear();
                dict_showName.Clear();
                tradeAlertItemReady = false;
                dict_broker_group.Clear();
                dict_broker_adapter.Clear();

                dict_subBrokerAcc_status.Clear();
                dict_brokerAcc_subAcc.Clear();
                dict_account_inventorID.Clear();
                dict_mainBrokerAcc_status.Clear();
                dict_brokerGroupAcc_status.Clear();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Sends five general queries through the quote API for one logged-in account, each keyed
        /// as BrokerID-Account: broker "9001" with account "123" gives "9001-123". Each query is
        /// logged after it is sent. The first exception stops the remaining queries and is logged.
        /// </summary>
        void DoGeneralQueryAfterTradeAccountLogined(string BrokerID, string Account)
        {
            try
            { 
                string BrokerIDNAcc = BrokerID + "-" + Account;

                // Every query gets the same MsgCode of 0 and the same other arguments; only the
                // query name changes.
                int MsgCode = 0;
                MainContent.QuoteAPI.GeneralQuery(MsgCode, "QueryExecEtfOptExercise", "", 1, BrokerIDNAcc);
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[DoGeneralQueryAfterTradeAccountLogined] QuoteAPI.GeneralQuery QueryExecEtfOptExercise " + BrokerIDNAcc }); //debug

                MainContent.QuoteAPI.GeneralQuery(MsgCode, "QueryHoldPrompt", "", 1, BrokerIDNAcc);
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[DoGeneralQueryAfterTradeAccountLogined] QuoteAPI.GeneralQuery QueryHoldPrompt " + BrokerIDNAcc }); //debug

                MainContent.QuoteAPI.GeneralQuery(MsgCode, "QueryCoverShortage", "", 1, BrokerIDNAcc);
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[DoGeneralQueryAfterTradeAccountLogined] QuoteAPI.GeneralQuery QueryCoverShortage " + BrokerIDNAcc }); //debug

                MainContent.QuoteAPI.GeneralQuery(MsgCode, "QueryRiskToday", "", 1, BrokerIDNAcc);
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[DoGeneralQueryAfterTradeAccountLogined] QuoteAPI.GeneralQuery QueryRiskToday " + BrokerIDNAcc }); //debug

				MainContent.QuoteAPI.GeneralQuery(MsgCode, "QueryDerivativesMsg", "", 1, BrokerIDNAcc);
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[] { "[DoGeneralQueryAfterTradeAccountLogined] QuoteAPI.GeneralQuery QueryDerivativesMsg " + BrokerIDNAcc }); //debug
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
