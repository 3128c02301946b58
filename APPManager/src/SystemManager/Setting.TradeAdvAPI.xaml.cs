/*
 * Restores order-status alert flags from app settings, starts the advanced trade API connection on
 * a worker thread, and handles that API's quote-alert and command callbacks. Quote-alert updates
 * are filtered against alerts already shown or deleted; the survivors can play a sound, fill a
 * topmost window placed at the bottom-left, and arm a one-shot timer that hides that window again.
 * Command messages track the connection state and retry the connection up to three times; a
 * permission update rebuilds the order-security rules. That rebuild reads every account/symbol
 * rule from the core, deletes invalid, foreign-account, duplicated or variant-excluded rules,
 * keeps the rest per account in the shared static dictionary, and then reapplies them. State is
 * shared through static fields of this class and of other classes, and most paths log exceptions
 * instead of rethrowing them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Diagnostics;
using System.Drawing.Imaging;

using I4Framework;
using I4Framework.Enums;
using System.Media;
using Newtonsoft.Json.Linq;

using System.IO.Pipes;
using System.Security.Principal;
using Microsoft.Win32;
using System.Threading;
using System.Security.Cryptography;
using System.Management;
using TCTradeAdvAPILib;
using Newtonsoft.Json;
using CefSharp;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Setting.xaml 的互動邏輯
    /// </summary>
    public partial class Setting : UserControl
    {
        #region AlertData

        /// <summary>
        /// Copies each order-status alert option from the app common properties into static fields,
        /// then hands them on through SetOrderStatusAlert. A missing flag reads as "0", so it is
        /// off unless it was stored. The connected branch of TradeAdvAPI_OnCommandMsg calls this
        /// method. If an exception occurs partway, it is only logged, and the fields assigned
        /// before the failure keep their new values.
        /// </summary>
        public static void RestoreOrderStatusAlert()
        {
            try
            {
                AlertAllCum = I4Framework.Func.GetAppCommonProperty("AlertAllCum", "0").ToString();
                AlertPartCum = I4Framework.Func.GetAppCommonProperty("AlertPartCum", "0").ToString();
                // The sound options are separate flags from their display flags, so a status can
                // be shown without a sound or sound without being shown.
                AlertAllCumSound = I4Framework.Func.GetAppCommonProperty("AlertAllCumSound", "0").ToString();

                AlertOrderFail = I4Framework.Func.GetAppCommonProperty("AlertOrderFail", "0").ToString();
                AlertOrderFailSound = I4Framework.Func.GetAppCommonProperty("AlertOrderFailSound", "0").ToString();

                AlertOrderSuccess = I4Framework.Func.GetAppCommonProperty("AlertOrderSuccess", "0").ToString();
                AlertOrderSuccessSound = I4Framework.Func.GetAppCommonProperty("AlertOrderSuccessSound", "0").ToString();

                AlertOrderNoResponse = I4Framework.Func.GetAppCommonProperty("AlertOrderNoResponse", "0").ToString();

                AlertOrderNoResponseTime = 3;
                // The stored text is parsed into seconds. When the property is absent, the text
                // "3" is supplied.
                int.TryParse(I4Framework.Func.GetAppCommonProperty("AlertOrderNoResponseTime", "3").ToString(), out AlertOrderNoResponseTime);

                AlertMarketNoResponse = I4Framework.Func.GetAppCommonProperty("AlertMarketNoResponse", "0").ToString();

                AlertMarketNoResponseTime = 3;
                int.TryParse(I4Framework.Func.GetAppCommonProperty("AlertMarketNoResponseTime", "3").ToString(), out AlertMarketNoResponseTime);

                // Writes every restored value to a single debug line, so a log trace shows exactly
                // what was passed on by the next call.
                I4Framework.Func.SystemLogger(Define.LogStatus.Debug, Application.Current, "[RestoreOrderStatusAlert] AlertAllCum=" + AlertAllCum + " AlertPartCum=" + AlertPartCum
                    + " AlertOrderFail=" + AlertOrderFail + " AlertOrderSuccess=" + AlertOrderSuccess
                    + " AlertOrderNoResponse=" + AlertOrderNoResponse + " AlertMarketNoResponse=" + AlertMarketNoResponse
                    + " AlertOrderNoResponseTime=" + AlertOrderNoResponseTime.ToString() + " AlertMarketNoResponseTime=" + AlertMarketNoResponseTime.ToString()
                    + " AlertAllCumSound=" + AlertAllCumSound
                    + " AlertOrderFailSound=" + AlertOrderFailSound
                    + " AlertOrderSuccessSound=" + AlertOrderSuccessSound
                    );

                // Must run after every field above has been assigned, because it passes the values
                // on as a set.
                SetOrderStatusAlert();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region TradeAdvAPI

        /// <summary>
        /// Returns at once. The connection happens on a new thread, so the caller, which may be a
        /// UI handler or an API callback during a retry, is not blocked while AdvAPI_Connect2 runs.
        /// Each call subscribes the quote-alert handler again before it connects.
        /// </summary>
        public static void TradeAdvAPIConnect()
        {
            I4Framework.Func.SystemLogger(Define.LogStatus.Debug, Application.Current, "[TradeAdvAPIConnect]");

            // The thread logs its start and end, and the "Thread end" line appears only after
            // AdvAPI_Connect2 returns or throws.
            Thread checkPipeThread = new Thread(delegate ()
            {
                try
                {
                    I4Framework.Func.SystemLogger(Define.LogStatus.Debug, Application.Current, "[TradeAdvAPIConnect] Thread start");
                    // The handler is attached before connecting, so quote-alert updates raised
                    // right after the connection are not missed.
                    MainContent.TradeAdvAPI.OnQuoteAlertUpdate += TradeAdvAPI_OnQuoteAlertUpdate;
                    MainContent.TradeAdvAPI.AdvAPI_Connect2(0x1E); // 交易警示＋商業費率＋K線資料備援＋下單安全
                    I4Framework.Func.SystemLogger(Define.LogStatus.Debug, Application.Current, "[TradeAdvAPIConnect] Thread end");
                }
                catch (Exception ex)
                {
                    // The catch is required here: an exception left unhandled on a thread created
                    // with new Thread ends the whole process in .NET.
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            });
            // IsBackground is left at its default of false, so this foreground thread keeps the
            // process alive until the connect call returns.
            checkPipeThread.Start();
        }

        /// <summary>
        /// Treats the callback text as a signal only. Just "OK" causes the alerts to be read back
        /// by index from GetQuoteAlertCount and GetQuoteAlert; any other text is only logged. Each
        /// JSON item that passes the filter is collected into list_data, then played, shown and
        /// timed as one batch.
        /// </summary>
        private static void TradeAdvAPI_OnQuoteAlertUpdate(string strData)
        {
            try
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Debug, Application.Current, "[TradeAdvAPI_OnQuoteAlertUpdate] strData=" + strData);

                if (strData == "OK")
                {
                    int count = MainContent.TradeAdvAPI.GetQuoteAlertCount();
                    I4Framework.Func.SystemLogger(Define.LogStatus.Debug, Application.Current, "[TradeAdvAPI_OnQuoteAlertUpdate] count=" + count.ToString());

                    List<string> list_data = new List<string>();
                    for (int i = 0; i < count; i++)
                    {
                        string data = MainContent.TradeAdvAPI.GetQuoteAlert(i);
                        I4Framework.Func.SystemLogger(Define.LogStatus.Debug, Application.Current, "[TradeAdvAPI_OnQuoteAlertUpdate] i=" + i.ToString() + " data=" + data);

                        // Each alert arrives as JSON text. Any of the four fields that is missing
                        // stays an empty string below, so an item with no Touch field is filtered
                        // out.
                        Newtonsoft.Json.Linq.JObject job = JsonConvert.DeserializeObject(data) as JObject;

                        string Touch = "";
                        string Status = "";
                        string AlertID = "";
                        string TouchTime = "";
                        if (job["Touch"] != null)
                        {
                            Touch = job["Touch"].ToString();
                        }
                        if (job["Status"] != null)
                        {
                            Status = job["Status"].ToString();
                        }
                        if (job["AlertID"] != null)
                        {
                            AlertID = job["AlertID"].ToString();
                        }
                        if (job["TouchTime"] != null)
                        {
                            TouchTime = job["TouchTime"].ToString();
                        }

                        // An item is kept only if all four tests pass: Status is not "-1", Touch
                        // is non-empty, AlertID+TouchTime is not in the window's deleted list, and
                        // no item with the same AlertID is already in the window's data. For
                        // example, AlertID "A7" with TouchTime "093015" is checked as the key
                        // "A7093015".
                        if (Status != "-1")
                        {
                            if (Touch != "")
                            {
                                // The deleted list holds AlertID and TouchTime joined with nothing
                                // between them. A later touch of the same alert has a new
                                // TouchTime, so it is not blocked by an earlier deletion.
                                if (!QuoteAlertWindow.list_delete_id_time.Contains(AlertID + TouchTime))
                                {
                                    // 已經 show value&status=0 的條件， 不要再 show value&status=-1
                                    bool found = false;
                                    // Linear scan of the window's current data. A match on AlertID
                                    // alone suppresses the item, whatever its status or time.
                                    foreach (QuoteAlertData qa in QuoteAlertWindow.quoteAlertDatas)
                                    {
                                        if (qa.AlertID == AlertID)
                                        {
                                            found = true;
                                            break;
                                        }
                                    }
                                    if (!found)
                                    {
                                        list_data.Add(data);
                                    }
                                }
                            }
                        }
                    }

                    // The sound settings are re-read on every update, so a change in the settings
                    // applies to the next alert without a restart.
                    AlertMessageSound = I4Framework.Func.GetAppCommonProperty("AlertMessageSound", "0").ToString();
                    AlertMessageSoundFile = I4Framework.Func.GetAppCommonProperty("AlertMessageSoundFile", "").ToString();
                    I4Framework.Func.SystemLogger(Define.LogStatus.Debug, Application.Current,
                        "[TradeAdvAPI_OnQuoteAlertUpdate] AlertMessageSound=" + AlertMessageSound
                        + " AlertMessageSoundFile=" + AlertMessageSoundFile);

                    // 未設定或檔案不存在時，使用 app culture 目錄下的 tada.wav

                    if (AlertMessageSoundFile == "" || !System.IO.File.Exists(AlertMessageSoundFile))
                    {
                        // The culture path is concatenated without adding a separator, so it must
                        // already end with one. If tada.wav is also missing, this path is still
                        // kept, and the existence check below stops playback.
                        AlertMessageSoundFile = I4Framework.Prop.AppCulturePath + "tada.wav";
                        if (System.IO.File.Exists(AlertMessageSoundFile))
                        {
                            I4Framework.Func.SystemLogger(Define.LogStatus.Debug, Application.Current,
                                "[TradeAdvAPI_OnQuoteAlertUpdate] set AlertMessageSoundFile=" + AlertMessageSoundFile);
                        }
                        else
                        {
                            I4Framework.Func.SystemLogger(Define.LogStatus.Debug, Application.Current,
                                "[TradeAdvAPI_OnQuoteAlertUpdate] AlertMessageSoundFile (tada.wav) not exist "
                                + AlertMessageSoundFile);
                        }
                    }
                    else
                    {
                        I4Framework.Func.SystemLogger(Define.LogStatus.Debug, Application.Current,
                            "[TradeAdvAPI_OnQuoteAlertUpdate] set AlertMessageSoundFile=" + AlertMessageSoundFile);
                    }

                    I4Framework.Func.SystemLogger(Define.LogStatus.Debug, Application.Current,
                        "[TradeAdvAPI_OnQuoteAlertUpdate] list_data.Count=" + list_data.Count.ToString());
                    // When nothing new passed the filter, none of the rest happens: no sound, no
                    // window, and the hide timer is left as it is.
                    if (list_data.Count > 0)
                    {
                        // Sound plays only when the flag is exactly "1" and the chosen file
                        // exists. Otherwise only the values are logged.
                        if (AlertMessageSound == "1" && System.IO.File.Exists(AlertMessageSoundFile))
                        {
                            string wav_path = AlertMessageSoundFile;

                            if (System.IO.File.Exists(wav_path))
                            {
                                try
                                {
                                    // The player is reused while the path is unchanged and
                                    // recreated when the configured file changes. SoundPlayer.Play
                                    // plays asynchronously, so the handler goes on to the window
                                    // at once.
                                    if (soundPlayer_quoteAlert == null || soundPlayer_quoteAlert.SoundLocation != wav_path)
                                    {
                                        soundPlayer_quoteAlert = new SoundPlayer(wav_path);
                                    }
                                    soundPlayer_quoteAlert.Play();

                                    I4Framework.Func.SystemLogger(Define.LogStatus.Debug, Application.Current,
                                        "[TradeAdvAPI_OnQuoteAlertUpdate] soundPlayer_quoteAlert.Play file=" + wav_path);
                                }
                                catch (Exception ex)
                                {
                                    I4Framework.Func.SystemLogger(Define.LogStatus.Error, Application.Current,
                                        ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }
                            else
                            {
                                I4Framework.Func.SystemLogger(Define.LogStatus.Debug, Application.Current,
                                    "[TradeAdvAPI_OnQuoteAlertUpdate] wav_path not exist!! wav_path=" + wav_path);
                            }
                        }
                        else
                        {
                            I4Framework.Func.SystemLogger(Define.LogStatus.Debug, Application.Current,
                                "[TradeAdvAPI_OnQuoteAlertUpdate] ........AlertMessageSound=" + AlertMessageSound
                                + " AlertMessageSoundFile=" + AlertMessageSoundFile);
                        }

                        // Unlike the other flags, this one defaults to "1", so the window appears
                        // unless the setting has been turned off explicitly.
                        AlertMessage = I4Framework.Func.GetAppCommonProperty("AlertMessage", "1").ToString();
                        if (AlertMessage == "1")
                        {
                            // WPF windows may only be touched on their dispatcher thread.
                            // BeginInvoke queues the work and returns without waiting, so the
                            // timer below is usually armed before the window is actually shown.
                            MainContent.self.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                try
                                {
                                    // A window that was closed is unloaded and cannot be shown
                                    // again, so it is recreated. A window hidden by
                                    // QuoteAlertTimeUp stays loaded and is reused together with
                                    // its existing data.
                                    if (QuoteAlertWindow.self == null || !QuoteAlertWindow.self.IsLoaded)
                                    {
                                        QuoteAlertWindow.self = new QuoteAlertWindow();                                    
                                    }
                                    // Every item in the batch is added before the window is shown.
                                    // The closure captures list_data, which is not changed after
                                    // this point.
                                    foreach (string data in list_data)
                                    {
                                        QuoteAlertWindow.self.SetData(data);
                                    }
                                    // Topmost, Show and then Activate bring the window in front of
                                    // other applications.
                                    QuoteAlertWindow.self.Topmost = true;
                                    QuoteAlertWindow.self.Show();
                                    QuoteAlertWindow.self.Activate();

                                    // 移到最下方
                                    Rect desk_size = System.Windows.SystemParameters.WorkArea;
                                    // The position is set after Show, at the bottom-left of the
                                    // work area, which excludes the taskbar. Example: a work area
                                    // bottom of 1040 and a window Height of 200 give Top = 840.
                                    QuoteAlertWindow.self.Left = desk_size.Left;
                                    QuoteAlertWindow.self.Top = desk_size.Bottom - QuoteAlertWindow.self.Height;
                                }
                                catch (Exception ex)
                                {
                                    I4Framework.Func.SystemLogger(Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));

                            AlertMessageTime = 3;
                            // The text is parsed in seconds, with "3" supplied when the property
                            // is absent. The timer below converts it to milliseconds, so 3 becomes
                            // 3000.
                            int.TryParse(I4Framework.Func.GetAppCommonProperty("AlertMessageTime", "3").ToString(), out AlertMessageTime);
                            I4Framework.Func.SystemLogger(Define.LogStatus.Debug, Application.Current, 
                                "[TradeAdvAPI_OnQuoteAlertUpdate] AlertMessageTime=" + AlertMessageTime.ToString());
                            // A value of 0 or less neither creates nor changes the timer. The
                            // window then stays up, and a timer that is already pending keeps its
                            // old deadline.
                            if (AlertMessageTime > 0)
                            {
                                if (quoteAlertTimer == null)
                                {
                                    // A period of 0 makes System.Threading.Timer fire only once,
                                    // after the due time, into QuoteAlertTimeUp on a thread-pool
                                    // thread.
                                    quoteAlertTimer = new System.Threading.Timer(QuoteAlertTimeUp, null, AlertMessageTime * 1000, 0);
                                }
                                else
                                {
                                    // Change restarts the countdown, so each new batch extends the
                                    // display. Example: with 3 seconds, a second batch 2 s after
                                    // the first hides the window 5 s after the first batch.
                                    quoteAlertTimer.Change(AlertMessageTime * 1000, 0);
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the one-shot timer fires. The timer is disposed and
        /// the field cleared, so the next alert batch creates a fresh timer instead of calling
        /// Change on a disposed one. The window is then hidden, not closed, on the UI dispatcher,
        /// so it stays loaded and keeps its data for reuse.
        /// </summary>
        private static void QuoteAlertTimeUp(object state)
        {
            try
            {
                if (quoteAlertTimer != null)
                {
                    quoteAlertTimer.Dispose();
                    quoteAlertTimer = null;
                }
                MainContent.self.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    try
                    {
                        // Errors from Hide are swallowed without logging, because the only purpose
                        // of this callback is to hide the window.
                        if (QuoteAlertWindow.self != null)
                        {
                            QuoteAlertWindow.self.Hide();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }));
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Decides where the order-security rules come from, and does so only when
        /// MainWindowPostfix is "4". If the cloud value EnableRiskSetting is "0", the local
        /// dictionary is cleared and the core is not touched. For the variants tested by
        /// system-name prefix or version type, the rules are always reloaded from the core. For
        /// other builds, SyncApConfig decides; TradeAdvAPI_OnCommandMsg calls this method after a
        /// permission update.
        /// </summary>
        public static void GetOrderSecurity()
        {
            try
            {
                if (MainContent.MainWindowPostfix == "4") // 一鍵式下單安全
                {
                    // 雲端 EnableRiskSetting 參數
                    // 是否啟用風險條件設定(0=關閉功能, 1=啟用)
                    if (I4Framework.Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false) == "0")
                    {
                        // 清掉下單安全設定
                        dict_orderSecurityItem.Clear();
                    }
                    else
                    {
                        // 1.以設定檔 mrm_ap.ini 的 [AppManager] 區段參數 SyncApConfig 優先
                        // 2.若 設定檔 mrm_ap.ini 不存在參數 SyncApConfig，則使用雲端參數 SyncApConfig
                        // SyncApConfig = 0 只使用 tcore 設定
                        // SyncApConfig = 1 或 2 使用 app 個人檔案管理設定值

                        if (!MainContent.TCSystemName.StartsWith("JALRELOR") && (Common.version_type != Common.VersionType.JALRELOR && Common.version_type != Common.VersionType.TW))
                        {
                            // Reads the AppManager section of the user_setting file. An empty or
                            // missing value falls back to the cloud value, whose own default is
                            // "0".
                            string _syncApConfig_ = TCoreAPI.Util.ReadString("AppManager", "SyncApConfig", null, 
                                user_setting, "utf-8", 1024);
                            if (string.IsNullOrEmpty(_syncApConfig_))
                            {
                                _syncApConfig_ = I4Framework.Func.GetAppGlobalPermanentData("SyncApConfig", "0", false);
                            }

                            I4Framework.Func.SystemLogger(Define.LogStatus.Debug, null,
                                "[GetOrderSecurity] SyncApConfig=" + _syncApConfig_);
                            // Only "1" and "2" select app-managed settings. "0" and any unexpected
                            // value fall through to a plain reload from the core.
                            if (_syncApConfig_ == "1" || _syncApConfig_ == "2")
                            {
                                // The rules are pulled from the core only when the user setting
                                // has been fetched and turned out empty. If it has not been
                                // fetched yet, or holds data, this call leaves the dictionary
                                // unchanged.
                                if (RiskSetting.getUserSetting && string.IsNullOrEmpty(RiskSetting.userSettingData))
                                {
                                    I4Framework.Func.SystemLogger(Define.LogStatus.Debug, "SystemManager.Setting",
                                        "[GetOrderSecurity] userSettingData is empty --> 取 tcore 交易安全設定 SetTCoreSavedSettingToApConfig");
                                    GetOrderSecuritySettingFromTCore();
                                    // The order matters: the core read fills the dictionary first,
                                    // and only then are those rules copied into the app
                                    // configuration.
                                    RiskSetting.self.SetTCoreSavedSettingToApConfig();
                                }
                            }
                            else
                            {
                                GetOrderSecuritySettingFromTCore();
                            }
                        }
                        else
                        {
                            GetOrderSecuritySettingFromTCore();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the shared dict_orderSecurityItem from the core. It loops over every
        /// trade-alert account and every permitted symbol, reads each rule by index, deletes the
        /// rules that must not stay, keeps the rest once per Account+Symbol+UserKey, and finally
        /// reapplies the rules through SetOrderSecurityItem. The dictionary is cleared even when
        /// the item list is not ready; in that case only waiting_get_orderSecurity is set.
        /// </summary>
        public static void GetOrderSecuritySettingFromTCore()
        {
            try
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Debug, Application.Current,
                    "[GetOrderSecuritySettingFromTCore] start");

                dict_orderSecurityItem.Clear();

                if (TradeAccount.tradeAlertItemReady)
                {
                    // 取得目前 TCore 商品權限清單
                    string symbol_list = MainContent.TradeAccountAPI.GetTradeAlertSymbolList();
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, "SystemManager.Setting", "GetTradeAlertSymbolList=" + symbol_list);

                    // Splits the symbol list on ';'. For example, "FUTURE;STOCK" gives two
                    // symbols. An empty list or a trailing ';' gives an empty-string symbol, which
                    // is still queried.
                    List<string> symbols = symbol_list.Split(';').ToList();

                    foreach (string broker_acc in TradeAccount.list_tradeAlertAccount)
                    {
                        foreach (string symbol in symbols)
                        {
                            // Each account/symbol pair is queried separately, so the number of
                            // calls to the core grows with accounts × symbols.
                            int count = MainContent.TradeAdvAPI.GetSecurityItemCount(broker_acc, symbol);

                            I4Framework.Func.SystemLogger(Define.LogStatus.Debug, "SystemManager.Setting", "[GetSecurityItemCount] count=" + count.ToString() + " broker_acc="+broker_acc+" symbol="+symbol);

                            I4Framework.Func.SystemLogger(Define.LogStatus.Debug, Application.Current, "GetSecurityItemCount count=" + count.ToString());

                            for (int i = 0; i < count; i++)
                            {
                                // A new item object is taken for each index and filled in place by
                                // GetOrderSecurity.
                                OrderSecurityItem item = Common.Get_TCTradeAdvAPILib_OrderSecurityItem();
                                MainContent.TradeAdvAPI.GetOrderSecurity(broker_acc, symbol, i, item);
                                I4Framework.Func.SystemLogger(Define.LogStatus.Debug, Application.Current,
                                    string.Format("[GetOrderSecurity] Account={0} Action={1} AlertID={2} OcDelayTime={3} OpenLimit={4} Status={5} Symbol={6} UserKey={7}",
                                    item.Account, item.Action, item.AlertID, item.OcDelayTime, item.OpenLimit, item.Status, item.Symbol, item.UserKey));

                                // Every rule read is recorded by AlertID here, including the ones
                                // deleted below. If an AlertID appears twice, the last item read
                                // wins.
                                TradeAccount.dict_orderSecurityID[item.AlertID] = item;

                                // For JALRELOR and TW, whole-category rules (FUTURE, OPTION,
                                // STOCK) are deleted from the core. In TW, open-limit rules are
                                // deleted too unless that setting is shown. Neither kind is kept
                                // in the dictionary.
                                if (MainContent.TCSystemName.StartsWith("JALRELOR") || (Common.version_type == Common.VersionType.JALRELOR || Common.version_type == Common.VersionType.TW))
                                {
                                    if (item.Symbol == "FUTURE" || item.Symbol == "OPTION" || item.Symbol == "STOCK")
                                    {
                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, "APPManager.SystemManager.Setting", "[GetOrderSecuritySettingFromTCore] 1 DeleteOrderSecurity AlertID=" + item.AlertID);
                                        TradeAccount.self.DeleteOrderSecurity(item);
                                        continue; // 忽略指定設定(交易品項)
                                    }

                                    if (Common.version_type == Common.VersionType.TW && ShowSetting_TradeAlertOpenLimit != "1")
                                    {
                                        if (item.UserKey == "TradeAlert_OpenLimit")
                                        {
                                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, "APPManager.SystemManager.Setting", "[GetOrderSecuritySettingFromTCore] 2 DeleteOrderSecurity AlertID=" + item.AlertID + " ShowSetting_TradeAlertOpenLimit != 1");
                                            TradeAccount.self.DeleteOrderSecurity(item);
                                            continue; // 忽略指定設定(交易品項)
                                        }
                                    }
                                }

                                // The checks below run in a fixed order after the variant
                                // exclusions: an empty UserKey, then an account that is neither
                                // "ALL" nor a trade-alert account. Either case deletes the rule in
                                // the core, but unlike the earlier exclusions it does not skip the
                                // supplement block further down.
                                if (item.UserKey == null || item.UserKey == "") // 刪除設定錯誤的條件
                                {
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, "APPManager.SystemManager.Setting", "[GetOrderSecuritySettingFromTCore] 2 刪除設定錯誤的條件 DeleteOrderSecurity AlertID=" + item.AlertID);
                                    TradeAccount.self.DeleteOrderSecurity(item);
                                }
                                else if (item.Account != "ALL" && !TradeAccount.list_tradeAlertAccount.Contains(item.Account))
                                {
                                    // 刪除非個別帳戶的條件
                                    // 只有 ALL 或等於個別帳戶才能有交易警示條件, 其他一律刪除
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, "APPManager.SystemManager.Setting", "[GetOrderSecuritySettingFromTCore] 3 刪除非個別帳戶的條件 DeleteOrderSecurity AlertID=" + item.AlertID);
                                    TradeAccount.self.DeleteOrderSecurity(item);
                                }
                                else
                                {
                                    // Items whose Action is DELETE are neither kept nor deleted
                                    // here.
                                    if (item.Action != (int)Define.ACTION.DELETE)
                                    {
                                        List<OrderSecurityItem> items = null;
                                        // Gets or creates the list for this account. The
                                        // write-back on the next lines makes sure the key exists
                                        // before the duplicate scan reads it.
                                        if (dict_orderSecurityItem.ContainsKey(item.Account))
                                        {
                                            items = dict_orderSecurityItem[item.Account];
                                        }
                                        else
                                        {
                                            items = new List<OrderSecurityItem>();
                                        }
                                        dict_orderSecurityItem[item.Account] = items;

                                        bool duplicated = false;
                                        // A duplicate means the same Account, Symbol and UserKey.
                                        // The first item read is kept and later ones are deleted
                                        // in the core. Example: two
                                        // "ALL"/"FUTURE"/"TradeAlert_OpenLimit" items leave only
                                        // the first in the dictionary.
                                        foreach (OrderSecurityItem existing in dict_orderSecurityItem[item.Account])
                                        {
                                            if (existing.Account == item.Account && existing.Symbol == item.Symbol && existing.UserKey == item.UserKey)
                                            {
                                                // On TW builds the account is masked with MaskID
                                                // before it is written to the log.
                                                if(Common.IsTW)
                                                {
                                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, "APPManager.SystemManager.Setting",
                                                        "[GetOrderSecuritySettingFromTCore] 4 setting duplicated DeleteOrderSecurity AlertID=" + item.AlertID
                                                        + " Account=" + TCoreAPI.Util.MaskID(item.Account) + " Symbol=" + item.Symbol + " UserKey=" + item.UserKey);
                                                }
                                                else
                                                {
                                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, "APPManager.SystemManager.Setting",
                                                        "[GetOrderSecuritySettingFromTCore] 4 setting duplicated DeleteOrderSecurity AlertID=" + item.AlertID
                                                        + " Account=" + item.Account + " Symbol=" + item.Symbol + " UserKey=" + item.UserKey);
                                                }
                                                TradeAccount.self.DeleteOrderSecurity(item);
                                                duplicated = true;
                                                break;
                                            }
                                        }
                                        if (duplicated)
                                        {
                                            // This continue skips the supplement block below for
                                            // the duplicate, unlike the rules deleted for an empty
                                            // UserKey or a foreign account.
                                            continue;
                                        }

                                        items.Add(item);
                                    }

                                }
                                #region 補強設定項目 (股票盤中暫停下單的延遲下單時間未傳到 Tcore 時，使用預設設定)
                                // A separate try, so that bad default data skips only this item's
                                // supplement and the loop goes on to the next index.
                                try
                                {
                                    // A STOCK OcDelayTime rule whose delay arrived as 0 takes its
                                    // delay and enable state from the "ALL"/"STOCK" default
                                    // setting. Example: a default of "TradeAlert_OcDelayTime":"5"
                                    // and "TradeAlert_OcDelayTime_Enable":"1" sets OcDelayTime 5
                                    // and Status 1, then updates the core.
                                    if (item.UserKey == "TradeAlert_OcDelayTime" && item.OcDelayTime == 0 && item.Symbol == "STOCK")
                                    {
                                        if (RiskSetting.dict_account_setting_default.ContainsKey("ALL") && RiskSetting.dict_account_setting_default["ALL"].ContainsKey(item.Symbol))
                                        {
                                            // The default entry is turned back into text and
                                            // parsed as a JSON object, so that its fields can be
                                            // read by name.
                                            JObject joStock = JsonConvert.DeserializeObject(RiskSetting.dict_account_setting_default["ALL"]["STOCK"].ToString()) as JObject;
                                            string _TradeAlert_OcDelayTime_Enable_ = "0";
                                            string _TradeAlert_OcDelayTime_Value_ = "0";

                                            if (joStock["TradeAlert_OcDelayTime_Enable"] != null)
                                            {
                                                _TradeAlert_OcDelayTime_Enable_ = joStock["TradeAlert_OcDelayTime_Enable"].ToString();
                                            }
                                            if (joStock["TradeAlert_OcDelayTime"] != null)
                                            {
                                                _TradeAlert_OcDelayTime_Value_ = joStock["TradeAlert_OcDelayTime"].ToString();
                                            }

                                            int _TradeAlert_OcDelayTime_Value = 0;
                                            int.TryParse(_TradeAlert_OcDelayTime_Value_, out _TradeAlert_OcDelayTime_Value);
                                            int _TradeAlert_OcDelayTime_Enable = 0;
                                            int.TryParse(_TradeAlert_OcDelayTime_Enable_, out _TradeAlert_OcDelayTime_Enable);

                                            // A missing, zero or non-numeric default delay parses
                                            // to 0 and leaves the item unchanged. A non-numeric
                                            // enable value becomes Status 0.
                                            if (_TradeAlert_OcDelayTime_Value > 0)
                                            {
                                                item.OcDelayTime = _TradeAlert_OcDelayTime_Value;
                                                item.Status = _TradeAlert_OcDelayTime_Enable;
                                                TradeAccount.self.UpdateOrderSecurity(item);
                                            }
                                        }
                                    }
                                }
                                #endregion
                                catch (Exception ex)
                                {
                                    I4Framework.Func.SystemLogger(Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }
                        }
                    }

                    // 交易警示條件為各券商組合關係, 原則上不建議刪除整個會話, 並使用相同的下單安全條件重新建立
                    if (MainContent.TCSystemName.StartsWith("JALRELOR") || (Common.version_type == Common.VersionType.JALRELOR || Common.version_type == Common.VersionType.TW))
                    {
                        // JALRELOR and TW apply the rules once, for the account ALL with an empty
                        // symbol.
                        TradeAccount.self.SetOrderSecurityItem("ALL", "");
                    }
                    else
                    {
                        // The same SyncApConfig lookup as in GetOrderSecurity: the user_setting
                        // file first, then the cloud value, with "0" as the default.
                        string _syncApConfig_ = TCoreAPI.Util.ReadString("AppManager", "SyncApConfig", null,
                                user_setting, "utf-8", 1024);
                        if (string.IsNullOrEmpty(_syncApConfig_))
                        {
                            _syncApConfig_ = I4Framework.Func.GetAppGlobalPermanentData("SyncApConfig", "0", false);
                        }

                        I4Framework.Func.SystemLogger(Define.LogStatus.Debug, Application.Current,
                            "SyncApConfig=" + _syncApConfig_);
                        if (_syncApConfig_ == "1" || _syncApConfig_ == "2")
                        {
                            // The rules are left as they are only when both the user and the
                            // default settings were fetched and are non-empty, because the app
                            // configuration then supplies them. Any other state reapplies the
                            // three categories for "ALL", just as in the "0" case.
                            if (RiskSetting.getUserSetting && RiskSetting.getDefaultSetting &&
                                RiskSetting.userSettingData != "" && RiskSetting.defaultSettingData != "")
                            {
                                // 已取得 AP 設定值與預設值，下單安全設定由 AP 設定值同步，不另外重設
                            }
                            else
                            {
                                // 以上條件未成立，如同 _syncApConfig_ = 0
                                TradeAccount.self.SetOrderSecurityItem("ALL", "FUTURE");
                                TradeAccount.self.SetOrderSecurityItem("ALL", "OPTION");
                                TradeAccount.self.SetOrderSecurityItem("ALL", "STOCK");
                            }
                        }
                        else // _syncApConfig_ = 0 (使用原廠設定值)
                        {
                            // Reached for "0" and for any value other than "1" or "2".
                            TradeAccount.self.SetOrderSecurityItem("ALL", "FUTURE");
                            TradeAccount.self.SetOrderSecurityItem("ALL", "OPTION");
                            TradeAccount.self.SetOrderSecurityItem("ALL", "STOCK");
                        }
                    }
                }
                else
                {
                    // The trade-alert item list is not ready yet. The flag records that a rule
                    // load was requested, and the dictionary stays empty because it was cleared
                    // above.
                    waiting_get_orderSecurity = true;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Dispatches the command messages by type and code. Type 2 reports the connection state:
        /// code 1 marks the connection up and restores dependent settings, code 0 marks it down.
        /// Type 4 signals a permission update and rebuilds the order-security rules. Type 1 while
        /// disconnected retries the connection up to three times, then shows a tray message.
        /// </summary>
        private static void TradeAdvAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                // This type/code pair returns before the logging below, so it never appears in the
                // log.
                if (MsgType == 2 && MsgCode == 11)
                {
                    return;
                }

                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, Application.Current, 
                    "[TradeAdvAPI_OnCommandMsg] MsgType=" + MsgType.ToString() + " MsgCode=" + MsgCode.ToString()
                    + " MsgString=" + MsgString);

                if (MsgType == 2) // 一般連線狀況訊息 => CommandMsg_Connect
                {
                    if (MsgCode == 1) // CommandMsg_Connect_Connected
                    {
                        // The retry counter is reset, so a later drop gets a fresh set of three
                        // reconnect attempts.
                        MainContent.tradeAdvAPI_connected = true;
                        MainContent.tradeAdvAPI_connect_count = 0;

                        // 還原交易鍵盤自訂報單設定
                        RestoreOrderStatusAlert();
                        // These views may not exist yet, so each is checked for null. Their
                        // restore is queued on their own dispatcher, because this callback may run
                        // on another thread.
                        if (MainContent.generalSetting != null)
                        {
                            MainContent.generalSetting.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                try
                                {
                                    MainContent.generalSetting.RestoreTradeCustom();
                                }
                                catch (Exception ex)
                                {
                                    I4Framework.Func.SystemLogger(Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                        if (MainContent.tradePreference != null)
                        {
                            MainContent.tradePreference.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                try
                                {
                                    MainContent.tradePreference.RestoreTradeCustom();
                                }
                                catch (Exception ex)
                                {
                                    I4Framework.Func.SystemLogger(Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                        // Unlike the two views above, these singletons are restored directly on
                        // the callback thread, without going through a dispatcher.
                        if (MarketConvertSetting.self != null)
                        {
                            MarketConvertSetting.self.RestoreMarketConvertSetting();
                        }
                        if (SlicedSetting.self != null)
                        {
                            SlicedSetting.self.RestoreSlicedSetting();
                        }
                        if (ReportMonitorSettingWindow.self != null)
                        {
                            ReportMonitorSettingWindow.self.RestoreSettingToTCore();
                        }
                    }
                    else if (MsgCode == 0)
                    {
                        MainContent.tradeAdvAPI_connected = false;
                    }
                }
                else if(MsgType == 4)
                {
                    // ADVAPI_PERMISSION_UPDATE_MSG = 4(OnCommandMsg);
                    is_COMMAND_MSG_PERMISSION_READY = true;
                    GetOrderSecurity();
                    if (MainContent.chasingSetting != null)
                    {
                        MainContent.chasingSetting.SetDefaultToTCore();
                    }
                }
                else if (MsgType == 1 && !MainContent.tradeAdvAPI_connected /*避免於 SendAPConfig Reconnect 時, 接收到 tcore 斷線訊息, 使得 tradeAdvAPI_connected 變 false */)
                {
                    // The counter allows three retries. With counts 0, 1 and 2 a reconnect starts
                    // on a new thread; the fourth type-1 message while still disconnected shows
                    // the error instead.
                    if (MainContent.tradeAdvAPI_connect_count < 3)
                    {
                        MainContent.tradeAdvAPI_connect_count += 1;
                        TradeAdvAPIConnect();
                    }
                    else
                    {
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                        {
                            try
                            {
                                // The resource text, or "TradeAdvAPI Error" when the resource is
                                // missing, is the title; the core's message text is the body. It
                                // runs on the application dispatcher because it touches the UI.
                                MainContent.self.ShowSystemTrayMessage(I4Framework.Func.GetResource("APPM.k918.3", "TradeAdvAPI Error").ToString(), MsgString, "", "", "", false, 0, 0, "", "", "", "", true, "#EA5A15", "#000000", "#ffffff");
                            }
                            catch (Exception ex)
                            {
                                I4Framework.Func.SystemLogger(Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    }
                }

                // Logs the end of handling. Every message except the early-returned pair gets a
                // start line and an end line, which makes an exception in between visible as a
                // missing end.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, Application.Current,
                    "[TradeAdvAPI_OnCommandMsg] MsgType=" + MsgType.ToString() + " MsgCode=" + MsgCode.ToString()
                    + " MsgString=" + MsgString + " ......end");
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Fills a new OrderStatusItems from the core, logs every field, and returns it. If
        /// anything throws, it returns null, so callers must check for null before reading the
        /// fields.
        /// </summary>
        public static OrderStatusItems GetOrderStatusAlert()
        {
            try
            {
                OrderStatusItems orderAlert = Common.Get_TCTradeAdvAPILib_OrderStatusItems();
                MainContent.TradeAdvAPI.GetOrderStatusAlert(orderAlert);
                I4Framework.Func.SystemLogger(Define.LogStatus.Debug, Application.Current,
                    "[GetOrderStatusAlert] AllFilled=" + orderAlert.AllFilled.ToString() + " SomeFilled=" + orderAlert.SomeFilled.ToString()
                    + " Fail=" + orderAlert.Fail.ToString() + " OrderSuccess=" + orderAlert.OrderSuccess.ToString()
                    + " TimeOut=" + orderAlert.TimeOut.ToString() + " TimeOutSecond=" + orderAlert.TimeOutSecond.ToString()
                    + " TimeOutFilled=" + orderAlert.TimeOutFilled.ToString() + " TimeOutFilledSecond=" + orderAlert.TimeOutFilledSecond.ToString()
                    );
                return orderAlert;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Builds a blank rule for the given account and symbol: Action 0, all numbers 0, AlertID
        /// and UserKey empty. An empty UserKey is exactly what GetOrderSecuritySettingFromTCore
        /// deletes as a bad rule, so callers must fill UserKey in before the rule is stored. It
        /// returns null if creation throws.
        /// </summary>
        public static OrderSecurityItem NewOrderSecurityItem(string broker_acc, string symbol)
        {
            try
            {
                OrderSecurityItem item = Common.Get_TCTradeAdvAPILib_OrderSecurityItem();
                item.Account = broker_acc;
                item.Action = 0;
                item.AlertID = "";
                item.OcDelayTime = 0;
                item.OpenLimit = 0;
                item.Status = 0;
                item.Symbol = symbol;
                item.UserKey = "";
                return item;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return null;
        }
        #endregion

    }
}
